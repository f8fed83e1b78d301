namespace RalsaFen.Entities
{

    /// <summary>
    /// AI interface for enemy types that can be passive towards an entity.
    /// </summary>
    public interface IPacifiableAI
    {
        /// <summary>
        /// Decided per player entity, so one enemy can be passive toward one player only.
        /// </summary>
        bool IsPassive(Entity player);
    }
}
