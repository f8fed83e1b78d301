namespace RalsaFen.NTSC
{
    /// <summary>
    /// Wholly internal enum.
    /// </summary>
    internal enum SignalType {
        /// <summary>
        /// RGB is 0.
        /// </summary>
        RGB,
        SVideo,
        /// <summary>
        /// Has fewer values than SignalPreset.
        /// </summary>
        Composite,
    }
}
