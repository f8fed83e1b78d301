/*
 * An achievement manager that does nothing: every method is empty, Platform reports None and
 * WasProperlyInitialized is always true, so code written against IAchievementManager runs
 * unchanged when there is no achievement service.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using Franca;

namespace RalsaFen
{
    public class NoneAchievementManager : IAchievementManager
    {
        public NoneAchievementManager()
        {
        }
        public void Update() { }

        public void Shutdown() { }

        public void AddAchievement(Achievement achievement) { }

        public void Unlock(Achievement achievement) { }

        public AchievementPlatform Platform { get => AchievementPlatform.None; }
        public bool WasProperlyInitialized { get => true; }
    }
}
