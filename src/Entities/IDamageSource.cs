/*
 * Says whether touching this causes damage, and whether that damage kills outright.
 */
namespace RalsaFen.Entities;

public interface IDamageSource
{
    bool DamagesWhenTouched { get; }
    bool InstantDeath { get; }
}
