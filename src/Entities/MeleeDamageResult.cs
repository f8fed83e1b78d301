using Franca;
using RalsaFen.Particles;

namespace RalsaFen.Entities
{
    /// <summary>
    /// How an entity responds to a melee hit; ApplyDefault is 0, so it is the default.
    /// </summary>
    public enum MeleeDamageResult
    {
        //Default damage
        ApplyDefault,
        //No damage, just play SFX
        PlaySfx,
        //Do nothing, plus erase the attack
        Invincible,
        //Eat the attack, but play a certain SFX
        Missed,
        //Don't actually do anything, but hit stop
        HitStopOnly
    }
}
