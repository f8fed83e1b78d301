namespace RalsaFen.Entities
{
    /// <summary>
    /// The styles of jump that are permitted.
    /// </summary>
    public enum JumpStyle {
        /// <summary>
        /// Default jumping.
        /// </summary>
        Default,
        /// <summary>
        /// Spin-style jumping.
        /// </summary>
        Spin,
    }

}
