/*
 * Outcomes an IOniAI returns from OnTakeSuperDamage when taking super damage.
 */
namespace RalsaFen.Entities
{

    public enum SuperDamageResult
    {
        ApplyDefault,
        SfxOnly,
        Invincible
    }
}
