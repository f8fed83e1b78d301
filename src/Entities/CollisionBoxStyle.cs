/*
 * Chooses between default and projectile handling of collision boxes.
 */
namespace RalsaFen.Entities;

public enum CollisionBoxStyle
{
    Default,
    Projectile
}
