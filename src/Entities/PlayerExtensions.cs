/*
 * Stealth value for a player: 0 when the player is null, not stealthed, or the base value is 0;
 * the base value under partial stealth; and 1 under full stealth.
 */
using Franca;
using Franca.Tweening;
using RalsaFen.Sprites;
using RalsaFen.Particles;
using RalsaFen.Maps;

namespace RalsaFen.Entities;

public static class PlayerExtensions
{
    public static double GetStealthEffectiveness(this Player player, double baseStealthEffectiveness)
    {
        if (player is null)
            return 0;

        if (player.Stealthed is false)
            return 0;

        // A zero base value returns 0 even under full stealth.
        if (baseStealthEffectiveness == 0)
            return 0;

        if (player.FullStealth is false)
            return baseStealthEffectiveness;

        return 1;
    }
}
