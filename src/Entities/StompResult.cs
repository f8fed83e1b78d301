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
        /// <summary>
        /// The stomp does not count: the stomper touches the entity and is hurt.
        /// </summary>
        Hurt,
        /// <summary>
        /// Kills like Bounce but without the stomp sound; WithBounceSound turns it into Bounce.
        /// </summary>
        Die,
    }
}
