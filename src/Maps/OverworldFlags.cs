using Franca;
using RalsaFen.Entities;
using RalsaFen.Sprites;
using RalsaFen.Steam;
using System;

namespace RalsaFen.Maps
{
    /// <summary>
    /// Flags denoting properties about overworld tiles.
    /// </summary>
    [Flags]
    public enum OverworldFlags
    {
        //Nothing set
        None = 0x00,
        //Can walk through
        Road = 0x01,
        /// <summary>
        /// Declared without a comment; like the other flags it can be combined, e.g. Road | Stop |
        /// Level is 0x07.
        /// </summary>
        Stop = 0x02,
        //This tile is a level
        Level = 0x04,
        //This level is cleared
        Cleared = 0x08,
    }
}
