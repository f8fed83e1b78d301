/*
 * Names the achievement platform a manager reports through; None means no platform.
 */
namespace RalsaFen;

public enum AchievementPlatform
{
    None,
    Steam
}
