/*
 * Contract for an achievement back end: update, shut down, add and unlock achievements, and report
 * its platform and whether initialization succeeded.
 */
namespace RalsaFen;

public interface IAchievementManager
{
    void Update();

    void Shutdown();

    void Unlock(Achievement achievement);

    void AddAchievement(Achievement achievement);

    AchievementPlatform Platform { get; }

    bool WasProperlyInitialized { get; }
}
