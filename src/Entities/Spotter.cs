/*
 * Decides whether one entity can see another by applying checks in order: a stealth-shortened
 * range, an optional view cone, a facing test, the squared distance, and finally a tile ray cast
 * that fails at the first blocking tile.
 */
using System.Linq;
using Franca;

namespace RalsaFen.Entities;

public static class Spotter
{
    public static bool CanSpot(Entity? spotter, Entity? player,
        double spotDist, double stealthEffectiveness, bool facingMatters, double maxAngle = 0)
    {
        if (spotter is null || player is null)
            return false;

        // Clamped to the range 0 to 1; at 0 the player's stealth is ignored.
        stealthEffectiveness = Calc.Clamp(stealthEffectiveness, 0, 1);

        if (stealthEffectiveness > 0)
        {
            var pl = player as Player;
            // The range shrinks by the player's stealth factor. Example: a range of 5 with a
            // factor of 0.4 leaves 3.
            spotDist *= (1 - pl.GetStealthEffectiveness(stealthEffectiveness));
        }

        // A maxAngle of 0 turns the cone test off.
        if (maxAngle != 0)
        {
            var spotRayDirection = spotter.Mirror ? -Vector2.UnitX : Vector2.UnitX;

            var spotterPos = spotter.Position;
            if (spotter.Sprite is not null)
            {
                // The cone ray starts 0.25 below the top of the spotter's sprite and aims at the
                // middle of the player's sprite.
                var heightOffset = spotter.Sprite.SizeY - 0.25;
                spotterPos = new Vector2(
                    spotterPos.X,
                    spotterPos.Y - heightOffset);
            }

            var playerPos = player.Position;
            if (player.Sprite is not null)
            {
                var heightOffset = player.Sprite.SizeY / 2d;
                playerPos = new Vector2(
                    playerPos.X,
                    playerPos.Y - heightOffset);
            }

            var diff = playerPos - spotterPos;

            if (spotRayDirection.AbsAngleBetween(diff) > maxAngle)
                return false;
        }

        // Squared to compare with LengthSquared below. Example: a range of 3 gives 9, and a player
        // 2 across and 2 up (8) is within reach.
        spotDist *= spotDist;

        var diffPos = new Vector2(player.X, player.Y) - new Vector2(spotter.X, spotter.Y);
        var distSq = diffPos.LengthSquared();

        if (facingMatters)
        {
            // A mirrored spotter faces left, so a player more than 0.25 to its right is not seen;
            // the opposite holds when it is not mirrored.
            if (diffPos.X > 0.25 && spotter.Mirror)
                return false;

            if (diffPos.X < -0.25 && !spotter.Mirror)
                return false;
        }

        if (distSq <= spotDist)
        {
            // Both ends of the ray use the tile one row above the entity's feet.
            var ray = RayCaster.Cast(new Point(spotter.X.Floor(), (spotter.Y - 1).Floor()), new Point(player.X.Floor(), (player.Y - 1).Floor()));
            var checkOkay = true;
            foreach (var spot in ray)
            {
                // Each tile is tested at its center.
                if (spotter.Map.IsBlockingTile(spot.X + 0.5, spot.Y + 0.5))
                {
                    checkOkay = false;
                    break;
                }

                if (!checkOkay)
                    break;
            }
            return checkOkay;
        }

        return false;
    }
}
