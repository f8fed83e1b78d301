/*
 * Names an overworld effect: loading, or exiting a level.
 */
namespace RalsaFen;

public enum OverworldEffectType
{
    Load,
    ExitLevel,
}
