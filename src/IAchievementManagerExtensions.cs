/*
 * Registers every entry of Achievement.Achievements with an IAchievementManager and lets callers
 * unlock an achievement by its ident string.
 */
using System;

namespace RalsaFen
{
    public static class IAchievementManagerExtensions
    {
        public static void InitAchievements(this IAchievementManager manager)
        {
            foreach (Achievement achievement in Achievement.Achievements)
            {
                manager.AddAchievement(achievement);
            }
        }

        /// <summary>
        /// A null ident, or one that Achievement.GetAchievement cannot resolve, only logs a warning
        /// and the manager is not called.
        /// </summary>
        public static void Unlock(this IAchievementManager manager,
                                  string ident)
        {
            if (ident == null)
            {
                Console.WriteLine("Warning! Null ident for achievement in IAchievementManagerExtensions.Unlock!");
                return;
            }

            Achievement achievement = Achievement.GetAchievement(ident);
            if (achievement == null)
            {
                Console.WriteLine($"Warning! Null achievement for ident '{ident}' in IAchievementManagerExtensions.Unlock!");
                return;
            }
            manager.Unlock(achievement);
        }
    }
}
