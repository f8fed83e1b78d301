/*
 * Returns the larger of two BonkSound values by their ordering, and keeps the first one on a tie.
 */
namespace RalsaFen.Entities;

public static class BonkSoundExtensions
{
    public static BonkSound Max(this BonkSound bonkSound, BonkSound other)
    {
        if (other > bonkSound)
            return other;

        return bonkSound;
    }
}
