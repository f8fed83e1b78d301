/*
 * Classifies how damage was dealt: stomp, melee attack or super.
 */
namespace RalsaFen.Entities;

public enum DamageType
{
    Stomp,
    MeleeAttack,
    Super,
}
