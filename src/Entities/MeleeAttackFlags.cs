using System;

namespace RalsaFen.Entities
{
    /// <summary>
    /// Flags for melee attacks; Wallstick and AirSpin are defined.
    /// </summary>
    [Flags]
    public enum MeleeAttackFlags
    {
        None        = 0x00,
        /// <summary>
        /// A new flag needs its own bit, starting at 0x04.
        /// </summary>
        Wallstick   = 0x01,
        AirSpin     = 0x02,
    }
}
