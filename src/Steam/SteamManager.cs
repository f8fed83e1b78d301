/*
 * Owns the Steam API lifetime for one app ID. Initialize runs the Steamworks start-up checks in
 * order and stops at the first failure, logging the reason. On success it records the game ID and
 * registers callbacks for overlay changes and stats results. RunCallbacks, called each frame,
 * makes Steam deliver queued callbacks. The handlers ignore stats callbacks for other games and
 * re-raise the rest as events, which the SteamStats built in the constructor listens to and which
 * Update then drives.
 */
using System;
using System.Collections.Generic;
using Steamworks;

namespace RalsaFen.Steam
{
    public class SteamManager : ISteamManager
    {
        public SteamManager(uint appID)
        {
            this.appID = appID;
            // SteamStats subscribes to this manager's events in its constructor, so its handlers
            // are in place before any callback can arrive.
            stats = new SteamStats(this);
        }

        public SteamInitResult Initialize()
        {
            // Initialize does nothing more once it has succeeded; after a failure initialized
            // stays false, so a later call runs the whole sequence again.
            if (initialized)
                return SteamInitResult.OK;
            try
            {
                // When this returns true, Steam relaunches the game itself and the caller gets
                // RestartRequired, so the current process is expected to exit.
                if (SteamAPI.RestartAppIfNecessary(new AppId_t(appID)))
                {
                    return SteamInitResult.RestartRequired;
                }
            }
            catch (DllNotFoundException e)
            {
                Console.WriteLine("Could not initialize Steam API: Could not load [lib]steam_api.dll/so/dylib. It's likely not in the correct location.");
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
                return SteamInitResult.Failed;
            }
            catch (Exception e)
            {
                Console.WriteLine("Could not initialize Steam API: An exception occurred.");
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
                return SteamInitResult.Failed;
            }

            // Packsize and DllCheck are Steamworks.NET checks for struct packing and native
            // library versions; both must pass before SteamAPI.Init.
            if (!Packsize.Test())
            {
                Console.WriteLine("Could not initialize Steam API: Packsize Test returned false, the wrong version of Steamworks.NET is being run in this platform.");
                return SteamInitResult.Failed;
            }

            if (!DllCheck.Test())
            {
                Console.WriteLine("Could not initialize Steam API: DllCheck Test returned false, One or more of the Steamworks binaries seems to be the wrong version.");
                return SteamInitResult.Failed;
            }

            try
            {
                if (!SteamAPI.Init())
                {
                    Console.WriteLine("Could not initialize Steam API: SteamAPI.Init failed");
                    return SteamInitResult.Failed;
                }
            }
            catch (DllNotFoundException e)
            {
                Console.WriteLine("Could not initialize Steam API: Could not load [lib]steam_api.dll/so/dylib. It's likely not in the correct location.");
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
                return SteamInitResult.Failed;
            }
            catch (Exception e)
            {
                Console.WriteLine("Could not initialize Steam API: An exception occurred.");
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
                return SteamInitResult.Failed;
            }

            // we've initialized the Steam API

            gameID = new CGameID(SteamUtils.GetAppID());

            // The created Callback objects are kept in callbacks so they stay referenced for the
            // manager's lifetime.
            callbacks.Add(Callback<GameOverlayActivated_t>.Create(HandleOverlay));

            callbacks.Add(Callback<UserStatsReceived_t>.Create(UserStatsReceived));
            callbacks.Add(Callback<UserStatsStored_t>.Create(UserStatsStored));
            callbacks.Add(Callback<UserAchievementStored_t>.Create(AchievementStored));

            // Set only after every step has succeeded, so RunCallbacks and the stats handlers stay
            // inactive after a failed start.
            initialized = true;

            return SteamInitResult.OK;
        }

        public void RunCallbacks()
        {
            if (initialized)
            {
                SteamAPI.RunCallbacks();
            }
        }

        public void Update()
        {
            // Runs even before Initialize succeeds; SteamStats.Update returns early until Steam is
            // initialized.
            stats.Update();
        }

        public void Shutdown()
        {
            if (initialized)
            {
                try
                {
                    // Exceptions from SteamAPI.Shutdown are logged and swallowed so the caller's
                    // shutdown continues.
                    SteamAPI.Shutdown();
                }
                catch (Exception e)
                {
                    Console.WriteLine("An exception occurred while shutting down the Steam API.");
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }
            }
        }

        private void HandleOverlay(GameOverlayActivated_t callback)
        {
            // Copying the delegate before the null check keeps an unsubscribe between the check
            // and the call from causing a null invocation.
            var handler = OnOverlay;
            if (handler != null)
            {
                var e = new OverlayEvent(callback);
                handler(e);
            }
        }

        private void UserStatsReceived(UserStatsReceived_t callback)
        {
            if (!initialized)
                return;

            // Stats callbacks for other app IDs are ignored; the same filter guards the two
            // handlers below.
            if (callback.m_nGameID != (ulong)gameID)
                return;

            var handler = OnUserStatsReceived;
            if (handler != null)
            {
                var e = new UserStatsReceivedEvent(callback);
                handler(e);
            }
        }

        private void UserStatsStored(UserStatsStored_t callback)
        {
            if (!initialized)
                return;

            if (callback.m_nGameID != (ulong)gameID)
                return;

            var handler = OnUserStatsStored;
            if (handler != null)
            {
                var e = new UserStatsStoredEvent(callback);
                handler(e);
            }
        }

        private void AchievementStored(UserAchievementStored_t callback)
        {
            if (!initialized)
                return;

            if (callback.m_nGameID != (ulong)gameID)
                return;

            var handler = OnUserAchievementStored;
            if (handler != null)
            {
                var e = new UserAchievementStoredEvent(callback);
                handler(e);
            }
        }

        public string Username => SteamFriends.GetPersonaName();

        public ISteamStats Stats => stats;

        public bool Initialized => initialized;

        public uint AppID => appID;

        public CGameID GameID => gameID;

        /// <summary>
        /// Holds the Callback instances as object because their generic types differ.
        /// </summary>
        private List<object> callbacks = new List<object>();
        private bool initialized;
        private SteamStats stats;
        private CGameID gameID;
        private uint appID;

        public event OverlayEvent.Handler OnOverlay;
        public event UserStatsReceivedEvent.Handler OnUserStatsReceived;
        public event UserStatsStoredEvent.Handler OnUserStatsStored;
        public event UserAchievementStoredEvent.Handler OnUserAchievementStored;
    }
}
