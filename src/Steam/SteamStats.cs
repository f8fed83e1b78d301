/*
 * Mirrors the game's registered Steam achievements and int and float stats, and keeps them in step
 * with Steam. Update, called each frame, requests the current user's stats once. The received
 * callback marks them valid and loads achievement states, display text and stat values into the
 * registered objects. After that, any SetStat or Unlock sets a dirty flag, and the next Update
 * writes every registered stat and asks Steam to store them. Stored callbacks update achievement
 * flags and raise OnAchievementProgress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Steamworks;

namespace RalsaFen.Steam
{
    public class SteamStats : ISteamStats
    {
        public SteamStats(SteamManager parent)
        {
            this.parent = parent;
            this.achievements = new List<Achievement>();
            this.intStats = new List<Stat<int>>();
            this.floatStats = new List<Stat<float>>();

            Parent.OnUserStatsReceived += OnUserStatsReceived;
            Parent.OnUserStatsStored += OnUserStatsStored;
            Parent.OnUserAchievementStored += OnUserAchievementStored;
        }

        public void Update()
        {
            if (!Parent.Initialized)
            {
                return;
            }

            // If RequestCurrentStats returns false, requestedStats stays false and the request is
            // retried on the next Update.
            if (!requestedStats)
            {
                // Is Steam Loaded? if no, Can't get stats, done
                if (!Parent.Initialized)
                {
                    requestedStats = true;
                    return;
                }

                // If yes, request our stats
                requestedStats = SteamUserStats.RequestCurrentStats();
            }

            // If the stats aren't valid yet, we're done for now.
            if (!statsValid)
            {
                return;
            }

            // update stats
            if (storeStats)
            {
                // Every registered stat is written each time, not only the one that changed: an
                // int stat of 5 is sent again as 5 even when only a float stat was set.
                foreach (var stat in intStats)
                {
                    SteamUserStats.SetStat(stat.Name, stat.Value);
                }

                foreach (var stat in floatStats)
                {
                    SteamUserStats.SetStat(stat.Name, stat.Value);
                }

                // If StoreStats can't queue the upload, the flag stays set and the next Update
                // tries again.
                storeStats = !SteamUserStats.StoreStats();
            }
        }

        public void StoreStats()
        {
            storeStats = true;
        }

        public void SetStat<T>(Stat<T> stat, T value) where T : struct
        {
            // Membership is checked by reference, so only a Stat object returned from AddIntStat
            // or AddFloatStat passes; a new Stat with the same name throws.
            if (!intStats.Contains<Stat>(stat) && !floatStats.Contains<Stat>(stat))
                throw new Exception($"Unknown Steam stat '{stat.Name}'");

            stat.Value = value;
            storeStats = true;
        }

        private void OnUserAchievementStored(UserAchievementStoredEvent e)
        {
            foreach (var achiev in achievements)
            {
                if (achiev.Ident == e.AchievementName)
                {
                    // changed is true only for a locked-to-unlocked transition, which lets
                    // handlers tell a new unlock from a progress report or a repeat.
                    var changed = (e.Unlocked && !achiev.Unlocked);
                    achiev.Unlocked = e.Unlocked;

                    AchievementProgressHandler handler = OnAchievementProgress;
                    if (handler != null)
                        handler(achiev, e, changed);
                    // Stops at the first achievement whose Ident matches.
                    break;
                }
            }
        }

        private void OnUserStatsStored(UserStatsStoredEvent e)
        {
            if (e.Failed)
            {
                // A validation failure means Steam rejected some values; a synthetic OK received
                // event reloads achievements and stats from Steam so the local objects match
                // Steam's copy.
                if (e.ValidationFailure)
                {
                    Console.WriteLine("StoreStats - some failed to validate");

                    // Try to reloaded stats as they are valid
                    UserStatsReceived_t cb;
                    cb = new UserStatsReceived_t();
                    cb.m_eResult = EResult.k_EResultOK;
                    cb.m_nGameID = (ulong)parent.GameID;
                    OnUserStatsReceived(new UserStatsReceivedEvent(cb));
                }
                else
                {
                    Console.WriteLine("StoreStats - failed, " + e.Result);
                }
            }
        }

        private void OnUserStatsReceived(UserStatsReceivedEvent e)
        {
            if (!e.Failed)
            {
                statsValid = true;

                // Load achievements
                foreach (var achiev in achievements)
                {
                    // GetAchievement writes the unlock state straight into the achievement's
                    // Unlocked field; the display name and description are fetched only when that
                    // lookup succeeds.
                    if (SteamUserStats.GetAchievement(achiev.Ident, out achiev.Unlocked))
                    {
                        achiev.Name = SteamUserStats.GetAchievementDisplayAttribute(achiev.Ident, "name");
                        achiev.Description = SteamUserStats.GetAchievementDisplayAttribute(achiev.Ident, "desc");
                    }
                    else
                    {
                        Console.WriteLine("SteamUserStats.GetAchievement failed for Achievement " + achiev.Ident + Environment.NewLine + "Is it registered in the Steam Partner site?");
                    }
                }

                // Load stats
                foreach (var stat in intStats)
                {
                    // Reloading overwrites the in-memory values, including any that were set
                    // locally but not yet stored.
                    SteamUserStats.GetStat(stat.Name, out stat.Value);
                }

                foreach (var stat in floatStats)
                {
                    SteamUserStats.GetStat(stat.Name, out stat.Value);
                }
            }
            else
            {
                Console.WriteLine("RequestStats - failed, " + e.Result);
            }
        }

        public Stat<int> AddIntStat(string name)
        {
            var stat = new Stat<int>(name);
            intStats.Add(stat);
            return stat;
        }

        public Stat<float> AddFloatStat(string name)
        {
            var stat = new Stat<float>(name);
            floatStats.Add(stat);
            return stat;
        }

        public void AddAchievements(IEnumerable<Achievement> achievements)
        {
            foreach (var ach in achievements)
                AddAchievement(ach);
        }

        public void AddAchievement(Achievement achievement)
        {
            // Achievements added after stats were received get no state or display text until
            // another received event arrives.
            achievements.Add(achievement);
        }

        public void Unlock(Achievement achievement)
        {
            // SetAchievement changes Steam's local copy; StoreStats only marks the change, which
            // the next Update uploads once the stats are valid.
            SteamUserStats.SetAchievement(achievement.Ident);
            StoreStats();
        }

        public SteamManager Parent => parent;
        public event AchievementProgressHandler OnAchievementProgress;

        private SteamManager parent;
        private List<Achievement> achievements;
        private List<Stat<int>> intStats;
        private List<Stat<float>> floatStats;
        private bool statsValid;
        private bool requestedStats;
        private bool storeStats;
    }
}
