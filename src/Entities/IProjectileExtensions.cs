/*
 * Shared projectile helpers. One applies the usual outcome of a damage result to the target and
 * the projectile; the other finds the projectile's visual center from its foot position.
 */
using Franca;

namespace RalsaFen.Entities
{
    public static class IProjectileExtensions
    {
        public static void ApplyDefaultEffects(this ProjectileDamageResult result, Entity target, Entity projectile, bool destroyProjectileOnContact = true)
        {
            // An invincible target survives and the projectile breaks with a ping. Missed does
            // nothing. PlaySfx plays the stomp sound without touching the target.
            if (result == ProjectileDamageResult.Invincible)
            {
                if (destroyProjectileOnContact)
                {
                    projectile.Die();
                    Audio.PlaySound(AssetType.SfxPing);
                }
            }
            else if (result == ProjectileDamageResult.Missed)
            {
                // Nothing.
            }
            else if (result == ProjectileDamageResult.PlaySfx)
            {
                Audio.PlaySound(AssetType.SfxStomp);

                if (destroyProjectileOnContact)
                    projectile.Die();
            }
            else
            {
                // Any other result kills the target unless it is already dead or dying, so it is
                // never killed twice.
                if (!(target.Dead | target.Dying))
                    target.Die();

                if (destroyProjectileOnContact)
                    projectile.Die();
            }
        }

        public static Vector2 GetGraphicalCenter(this IProjectile projectile, Vector2 position, bool pixels)
        {
            var size = projectile.SpriteSizePixels;
            if (pixels)
            {
                // Position is in tiles. Example: for a sprite 16 pixels tall, the center is 8
                // pixels above the scaled foot position.
                return new Vector2(
                    position.X * Core.TileSize,
                    (position.Y * Core.TileSize) - size.Height / 2d
                );
            }
            else
            {
                // The same offset, converted to tiles by dividing by Core.TileSize.
                return new Vector2(
                    position.X,
                    position.Y - (size.Height / 2d) / Core.TileSize
                );
            }
        }
    }
}
