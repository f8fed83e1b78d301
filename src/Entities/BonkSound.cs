/*
 * Picks the sound for a bonk: none, the default, or rock smash.
 */
namespace RalsaFen.Entities;

public enum BonkSound
{
    None,
    Default,
    RockSmash,
}
