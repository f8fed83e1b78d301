namespace RalsaFen.Entities
{
    /// <summary>
    /// A projectile that is owned by another entity.
    /// </summary>
    public interface IOwnedProjectile : IProjectile
    {
        /// <summary>
        /// The entity that owns this projectile.
        /// </summary>
        Entity Owner { get; }
    }
}
