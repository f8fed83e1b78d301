/*
 * Extends IPatroller with a call that switches an entity to an AIGhost.GhostState.
 */
using RalsaFen.Sprites;

namespace RalsaFen.Entities
{
    public interface IGhostly : IPatroller
    {
        void ChangeState(AIGhost.GhostState state);
    }
}
