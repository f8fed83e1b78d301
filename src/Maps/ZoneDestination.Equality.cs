using System;

namespace RalsaFen.Maps
{
    public readonly partial struct ZoneDestination
    {
        /// <summary>
        /// Equal when map, position, flip and scene all match.
        /// </summary>
        public bool Equals(ZoneDestination other)
        {
            return MapName == other.MapName && Position.Equals(other.Position) && Flip == other.Flip && SceneName == other.SceneName;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(MapName, Position, Flip, SceneName);
        }
    }
}
