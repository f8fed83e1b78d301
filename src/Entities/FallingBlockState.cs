/*
 * Tracks a falling block's phase: idle, shaking or falling.
 */
namespace RalsaFen.Entities;

public enum FallingBlockState
{
    None,
    Shaking,
    Falling
}
