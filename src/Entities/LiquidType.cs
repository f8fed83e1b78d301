namespace RalsaFen.Entities
{
    /// <summary>
    /// The liquid types of which there are presently two.
    /// </summary>
    public enum LiquidType : byte {
        /// <summary>
        /// Stored as a byte; None is 0, so a zeroed value means no liquid.
        /// </summary>
        None    = 0,
        Water   = 1,
        Lava    = 2,
    };
}
