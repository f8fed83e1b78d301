/*
 * Projectile contract: hit and die calls, passability flags, and sprite and hitbox sizes in
 * pixels.
 */
using Franca;
using RalsaFen.Sprites;

namespace RalsaFen.Entities
{
    public interface IProjectile
    {
        void Hit(Entity target);
        void Die();
        bool IsProjectile { get; }
        bool IsProjectilePassable { get; }
        Size SpriteSizePixels { get; }
        Size HitboxSizePixels { get; }
    }
}
