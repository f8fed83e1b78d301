/*
 * Bit flags for movement directions, so diagonals combine; e.g. Left | Up = 3.
 */
using System;

namespace RalsaFen;

[Flags]
public enum AggregateMovement
{
    None = 0,
    Left = 1,
    Up = 2,
    Right = 4,
    Down = 8
}
