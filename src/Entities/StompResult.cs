namespace RalsaFen.Entities
{
    /// <summary>
    /// Outcome of a stomp; None is 0, so it is the default.
    /// </summary>
    public enum StompResult
    {
        None,
        Bounce,
        Deflect,
        Exploded,
        /// <summary>
        /// The values are implicit, so a new outcome should go at the end.
        /// </summary>
        Hit,
    }
}
