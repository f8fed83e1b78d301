/*
 * Lets an entity be told to start shooting in a given Direction.
 */
namespace RalsaFen.Entities;

public interface IArcher
{
    void StartShoot(Direction dir);
}
