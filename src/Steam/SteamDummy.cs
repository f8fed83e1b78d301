/*
 * Implements ISteamManager without touching Steam: Initialize always succeeds, the lifecycle calls
 * do nothing, OnOverlay is never raised, and DummyStats accepts achievements and stats but keeps
 * only the values written through SetStat.
 */
using System.Collections.Generic;

namespace RalsaFen.Steam
{
    public class SteamDummy : ISteamManager
    {
        private DummyStats stats;
        private bool initialized;

        public SteamDummy()
        {
            stats = new DummyStats();
        }

        public SteamInitResult Initialize()
        {
            initialized = true;
            return SteamInitResult.OK;
        }

        public void Shutdown()
        {
        }

        public void RunCallbacks()
        {
        }

        public void Update()
        {
        }

        /// <summary>
        /// Fixed text returned in place of a Steam persona name.
        /// </summary>
        public string Username => "N/A (Steam not enabled)";

        public bool Initialized => initialized;

        public ISteamStats Stats => stats;

        public event OverlayEvent.Handler OnOverlay;

        public class DummyStats : ISteamStats
        {
            /// <summary>
            /// Declared to satisfy the interface but never raised.
            /// </summary>
            public event AchievementProgressHandler OnAchievementProgress;
            
            public void StoreStats()
            {
            }

            /// <summary>
            /// The returned stat is not tracked, so SetStat here accepts any stat without the
            /// registration check that SteamStats makes.
            /// </summary>
            public Stat<int> AddIntStat(string name)
            {
                return new Stat<int>(name);
            }

            public Stat<float> AddFloatStat(string name)
            {
                return new Stat<float>(name);
            }

            public void AddAchievements(IEnumerable<Achievement> achievements)
            {
            }
            
            public void AddAchievement(Achievement achievement)
            {
            }

            public void Unlock(Achievement achievement)
            {
            }
            
            public void SetStat<T>(Stat<T> stat, T value) where T : struct
            {
                stat.Value = value;
            }
        }
    }
}
