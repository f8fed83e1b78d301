namespace RalsaFen.Entities
{
    /// <summary>
    /// How an entity responds to a projectile hit; ApplyDefault is 0, so it is the default.
    /// </summary>
    public enum ProjectileDamageResult
    {
        //Default
        ApplyDefault,
        //No damage, just play SFX
        PlaySfx,
        //Do nothing, but significant enough to erase the projectile
        Invincible,
        //Eat the attack, but play a certain SFX
        Missed
    }
}
