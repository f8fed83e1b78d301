/*
 * Registers int and float stats and achievements, sets and stores stat values, unlocks
 * achievements and exposes a progress event.
 */
namespace RalsaFen.Steam
{
    using Steamworks;

    public interface ISteamStats
    {
        event AchievementProgressHandler OnAchievementProgress;

        void StoreStats();

        Stat<int> AddIntStat(string name);

        Stat<float> AddFloatStat(string name);

        void AddAchievement(Achievement achievement);

        void Unlock(Achievement achievement);

        void SetStat<T>(Stat<T> stat, T value) where T : struct;
    }
}
