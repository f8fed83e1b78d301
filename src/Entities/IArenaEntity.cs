/*
 * Flags for whether an entity counts as an arena enemy and whether being invisible counts as
 * defeated.
 */
namespace RalsaFen.Entities;

public interface IArenaEntity
{
    bool DefeatedIfInvisible { get; }
    bool CountsAsArenaEnemy { get; }
}
