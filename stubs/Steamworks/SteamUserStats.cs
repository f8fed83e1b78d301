// Stand-in for Steamworks.NET's SteamUserStats: the user's stats and achievements held in memory (written from its callers).
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamUserStats
    {
        private static readonly Dictionary<string, int> intStats = new Dictionary<string, int>();
        private static readonly Dictionary<string, float> floatStats = new Dictionary<string, float>();
        private static readonly HashSet<string> achieved = new HashSet<string>();
        private static readonly List<string> achievedSinceStore = new List<string>();

        private static ulong GameID => (ulong)new CGameID(SteamUtils.GetAppID());

        public static bool RequestCurrentStats()
        {
            UserStatsReceived_t result = new UserStatsReceived_t();
            result.m_nGameID = GameID;
            result.m_eResult = EResult.k_EResultOK;
            SteamAPI.Post(result);
            return true;
        }

        /// <summary>
        /// Sends the stats and achievements set since the last store: each newly reached
        /// achievement is reported (and logged where the client would show its overlay toast),
        /// then the store itself.
        /// </summary>
        public static bool StoreStats()
        {
            foreach (string name in achievedSinceStore)
            {
                Console.WriteLine("Steam: achievement unlocked: " + name);
                UserAchievementStored_t stored = new UserAchievementStored_t();
                stored.m_nGameID = GameID;
                stored.m_rgchAchievementName = name;
                SteamAPI.Post(stored);
            }
            achievedSinceStore.Clear();

            UserStatsStored_t result = new UserStatsStored_t();
            result.m_nGameID = GameID;
            result.m_eResult = EResult.k_EResultOK;
            SteamAPI.Post(result);
            return true;
        }

        public static bool GetStat(string name, out int data)
        {
            intStats.TryGetValue(name, out data);
            return true;
        }

        public static bool GetStat(string name, out float data)
        {
            floatStats.TryGetValue(name, out data);
            return true;
        }

        public static bool SetStat(string name, int data)
        {
            intStats[name] = data;
            return true;
        }

        public static bool SetStat(string name, float data)
        {
            floatStats[name] = data;
            return true;
        }

        public static bool GetAchievement(string name, out bool achieved)
        {
            achieved = SteamUserStats.achieved.Contains(name);
            return true;
        }

        public static bool SetAchievement(string name)
        {
            if (achieved.Add(name))
            {
                achievedSinceStore.Add(name);
            }
            return true;
        }

        /// <summary>
        /// The client holds no display texts for this app's achievements.
        /// </summary>
        public static string GetAchievementDisplayAttribute(string name, string key)
        {
            return string.Empty;
        }
    }
}
