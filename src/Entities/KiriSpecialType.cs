using System;

namespace RalsaFen.Entities
{
    /// <summary>
    /// Kiri's special move type.
    /// </summary>
    [Flags]
    public enum KiriSpecialType
    {
        /// <summary>
        /// Flags that may be combined; for example Shoryuken | DiveKick is 0x06.
        /// </summary>
        None        = 0x00,
        FollowUp    = 0x01,
        Shoryuken   = 0x02,
        DiveKick    = 0x04,
        /// <summary>
        /// Each value is a single bit, so a new type needs the next free bit, 0x10.
        /// </summary>
        EightWay    = 0x08,
    }
}
