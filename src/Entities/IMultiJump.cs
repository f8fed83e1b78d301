namespace RalsaFen.Entities
{
    /// <summary>
    /// Denotes whether or not this pickup/entity has a multijumping ability.
    /// </summary>
    public interface IMultiJump
    {
        /// <summary>
        /// Attempts to initiate a multijump.
        /// </summary>
        /// <returns>Whether a jump was started.</returns>
        bool TryJump();
    }
}
