/*
 * Throws with an alpha value and supplies an optional palette and a projectile sprite.
 */
using RalsaFen.Particles;
using RalsaFen.Sprites;

namespace RalsaFen.Entities
{
    public interface IThrower
    {
        void Throw(double alpha);
        Palette? ThrowPalette { get; }
        ISprite ProjectileSprite { get; }
    }
}
