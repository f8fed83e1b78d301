namespace RalsaFen.Maps
{
    /// <summary>
    /// How a layer is drawn past the map bounds; PerLayer is 0, so it is the default.
    /// </summary>
    public enum LayerOverflow
    {
        /// <summary>
        /// The checks performed for the out of bounds codepaths are done per-layer, and no repeating occurs.
        /// </summary>
        PerLayer,
        /// <summary>
        /// The layer is only rendered if it is in-bounds.
        /// </summary>
        Hide,
        /// <summary>
        /// The layer is repeated infinitely in all directions.
        /// </summary>
        Repeat,
        /// <summary>
        /// The layer is clamped to its nearest edge if it is out of bounds.
        /// </summary>
        Clamp,
    }
}
