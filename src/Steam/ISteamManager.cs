
namespace RalsaFen.Steam
{
    /// <summary>
    /// Interface for the Steam manager.
    /// </summary>
    public interface ISteamManager
    {
        /// <summary>
        /// Attempts to initialize the Steamworks API.
        /// </summary>
        /// <returns>The result of attempting to initialize.</returns>
        SteamInitResult Initialize();

        /// <summary>
        /// Shuts down the Steamworks API.
        /// </summary>
        void Shutdown();

        /// <summary>
        /// Updates the user stats.
        /// </summary>
        void Update();

        /// <summary>
        /// Runs the Steam callbacks.
        /// </summary>
        void RunCallbacks();

        /// <summary>
        /// The username of the current user, per Steam.
        /// </summary>
        string Username { get; }
        /// <summary>
        /// Whether the Steamworks api has been initialized.
        /// </summary>
        bool Initialized { get; }
        /// <summary>
        /// An overlay event, in terms of whether it has been toggled on or off.
        /// </summary>
        event OverlayEvent.Handler OnOverlay;
        /// <summary>
        /// Stats interface reached through the manager.
        /// </summary>
        ISteamStats Stats { get; }
    }
}
