namespace RalsaFen.Entities
{
    /// <summary>
    /// An entity with a destination.
    /// </summary>
    /// <inheritdoc />
    /// <seealso cref="RalsaFen.Entities.IEnterable" />
    /// <seealso cref="RalsaFen.Maps.ZoneDestination" />
    public interface IEnterableDestination : IEnterable
    {
        /// <summary>
        /// The destination zone.
        /// </summary>
        Maps.ZoneDestination Destination { get; }
    }
}
