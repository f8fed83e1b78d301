namespace RalsaFen.MiniGames
{
    /// <summary>
    /// The different resource types that can be managed by the microgame manager.
    /// </summary>
    public enum MiniGameResourceType {
        /// <summary>
        /// Image is 0; the values are implicit, so new types should go at the end.
        /// </summary>
        Image,
        Text,
        Binary,
        Sound,
        Music,
        /// <summary>
        /// TileMap is the last value.
        /// </summary>
        TileMap
    };
}
