using System;

namespace RalsaFen.Entities
{
    /// <summary>
    /// Flags for melee attacks; only the Wallstick bit is defined.
    /// </summary>
    [Flags]
    public enum MeleeAttackFlags
    {
        None        = 0x00,
        /// <summary>
        /// A new flag needs its own bit, starting at 0x02.
        /// </summary>
        Wallstick   = 0x01,
        AirSpin     = 0x02,
    }
}
