/*
 * Draw order flags with one bit each, Unspecified as zero, and values rising from UnderBlocks to
 * Foreground.
 */
using System;

namespace RalsaFen.Sprites
{
    [Flags]
    public enum SpriteDrawOrder
    {
        Unspecified   = 0x00,
        UnderBlocks   = 0x01,
        BeforeEntities = 0x02,
        Default       = 0x04,
        BeforePlayer  = 0x08,
        Player        = 0x10,
        Foreground    = 0x20,
    }
}
