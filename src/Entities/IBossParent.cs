/*
 * Lets a boss be notified when one of its minions is damaged.
 */
namespace RalsaFen.Entities;

public interface IBossParent
{
    void MinionDamaged(Entity minion);
}
