/*
 * Callback for achievement progress, flagging whether the unlock is new.
 */
namespace RalsaFen.Steam
{
    public delegate void AchievementProgressHandler(Achievement achievement, UserAchievementStoredEvent e, bool isNewUnlock);
}
