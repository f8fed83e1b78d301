/*
 * Byte flags for spike sides; each direction owns one bit, so sides can combine.
 */
namespace RalsaFen.Maps
{
    using System;
    using RalsaFen.Sprites;

    [Flags]
    public enum SpikeDirection : byte
    {
        None     = 0,
        Up       = 1 << 0,
        Left     = 1 << 1,
        Down     = 1 << 2,
        Right    = 1 << 3,
    }
}
