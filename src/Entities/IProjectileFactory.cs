/*
 * Creates a projectile entity from a given entity at a given position.
 */
using Franca;
using RalsaFen.Sprites;

namespace RalsaFen.Entities
{
    public interface IProjectileFactory
    {
        Entity MakeProjectile(Entity entity, Vector2 position);
    }
}
