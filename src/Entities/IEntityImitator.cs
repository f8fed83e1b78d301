namespace RalsaFen.Entities
{
    /// <summary>
    /// Denotes that this entity actually represents a different one.
    /// </summary>
    public interface IEntityImitator
    {
        /// <summary>
        /// The target entity being imitated.
        /// </summary>
        Entity ImitationTarget { get; }
    }
}
