/*
 * Supplies a custom pop-out coroutine for an entity, taking the same down flag as
 * PowerUp.PopOutOfBlock.
 */
using Coroutines;

namespace RalsaFen.Entities;

public interface IBangCustomPopOut
{
    Coroutine<int> PopOut(Entity entity, bool down);
}
