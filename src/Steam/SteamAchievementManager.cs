/*
 * Adapts an ISteamManager to IAchievementManager, forwarding achievement registration and unlocks
 * to its stats object.
 */
using System;

namespace RalsaFen.Steam
{
    public class SteamAchievementManager : IAchievementManager
    {
        public SteamAchievementManager(ISteamManager steam)
        {
            this.steam = steam ?? throw new ArgumentNullException(nameof(steam));
        }

        public void Update()
        {
            // Callbacks are dispatched first, so stats received or stored since the last frame are
            // applied before the stats update runs.
            steam.RunCallbacks();
            steam.Update();
        }

        public void Shutdown()
        {
            steam.Shutdown();
        }

        public void AddAchievement(Achievement achievement)
        {
            steam.Stats.AddAchievement(achievement);
        }

        public void Unlock(Achievement achievement)
        {
            if (achievement == null)
            {
                Console.WriteLine("Warning! Null achievement in SteamAchievementManager.Unlock!");
                return;
            }
            steam.Stats.Unlock(achievement);
        }

        public AchievementPlatform Platform => AchievementPlatform.Steam;
        /// <summary>
        /// Reports only whether a dummy was supplied, not whether a real manager's Initialize
        /// succeeded.
        /// </summary>
        public bool WasProperlyInitialized => !(steam is SteamDummy);

        private ISteamManager steam;
    }
}
