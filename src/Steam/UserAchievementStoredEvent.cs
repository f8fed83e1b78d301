/*
 * Converts Steam's achievement-stored callback into the achievement name, an unlock flag and
 * progress counts.
 */
using Steamworks;

namespace RalsaFen.Steam
{
    public class UserAchievementStoredEvent : SteamEvent
    {
        private UserAchievementStored_t callback;

        public readonly string AchievementName;
        public readonly bool Unlocked;
        public readonly uint Progress;
        public readonly uint MaxProgress;

        public delegate void Handler(UserAchievementStoredEvent e);

        public UserAchievementStoredEvent(UserAchievementStored_t callback)
        {
            this.callback = callback;

            AchievementName = callback.m_rgchAchievementName;
            // Steam sends a max progress of 0 when the achievement is fully unlocked; a progress
            // notification has a nonzero maximum and leaves Unlocked false.
            if (callback.m_nMaxProgress == 0)
                Unlocked = true;

            Progress = callback.m_nCurProgress;
            MaxProgress = callback.m_nMaxProgress;
        }
    }
}
