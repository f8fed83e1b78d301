/*
 * Something an entity can carry, with a callback when its carrier releases it.
 */
namespace RalsaFen.Entities;

public interface ICarriable
{
    bool IsCarriable { get; }
    void ReleasedBy(Entity ent);
}
