/*
 * Kind of second chance available: none, the default, or an arcade revive.
 */
namespace RalsaFen;

public enum SecondChanceType
{
    None,
    Default,
    ArcadeRevive,
}
