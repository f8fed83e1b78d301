namespace RalsaFen.Steam
{
    /// <summary>
    /// The result of calling <see cref="ISteamManager.Initialize" />.
    /// </summary>
    public enum SteamInitResult {
        /// <summary>
        /// Initialized successfully.
        /// </summary>
        OK,
        /// <summary>
        /// A restart is required first.
        /// </summary>
        RestartRequired,
        /// <summary>
        /// Didn't initialize successfully for some reason.
        /// </summary>
        Failed,
    }

}
