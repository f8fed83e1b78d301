using System;
using System.Runtime.InteropServices;

namespace RalsaFen.Maps
{
    /// <summary>
    /// An ID of a logical tile within a tileset; composed of the tileset ID within the full tilemap set, and the tile number within that tileset.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public readonly struct TileID : System.IEquatable<TileID>
    {
        /// <summary>
        /// Tileset and Tile overlap combined, so the struct fits in 4 bytes and the zero check
        /// reads both at once.
        /// </summary>
        [FieldOffset(0)]
        public readonly ushort Tileset;

        [FieldOffset(2)]
        public readonly ushort Tile;

        [FieldOffset(0)]
        private readonly int combined;

        public TileID(int tileset, int tile)
        {
            if (tileset < 0 || tileset > ushort.MaxValue)
                throw new System.ArgumentOutOfRangeException(nameof(tileset));

            if (tile < 0 || tile > ushort.MaxValue)
                throw new System.ArgumentOutOfRangeException(nameof(tile));

            // combined must be assigned before the overlapping fields so every field of the struct
            // is set before it is used.
            combined = 0;
            Tileset = (ushort)tileset;
            Tile = (ushort)tile;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            TileID? other = obj as TileID?;
            if (other == null)
                return false;

            return other.Value.Tileset == this.Tileset && other.Value.Tile == this.Tile;
        }

        public bool Equals(TileID other)
        {
            return other.Tileset == this.Tileset && other.Tile == this.Tile;
        }

        public override int GetHashCode()
        {
            // Packs both halves without collisions; for example (1, 2) hashes to 65538.
            return (Tileset << 16) | Tile;
        }

        public static bool operator ==(TileID lhs, TileID rhs)
        {
            return lhs.Equals(rhs);
        }

        public static bool operator !=(TileID lhs, TileID rhs)
        {
            return !lhs.Equals(rhs);
        }

        public override string ToString()
        {
            return $"({Tileset.ToStringInvariant()},{Tile.ToStringInvariant()})";
        }

        /// <summary>
        /// Uses the top value in both halves, which the constructor accepts as in range.
        /// </summary>
        private static readonly TileID entityID = new TileID(ushort.MaxValue, ushort.MaxValue);

        /// <summary>
        /// Represents an entity marker within a map file; this is followed by the object ID.
        /// </summary>
        public static TileID EntityID => entityID;

        /// <summary>
        /// True only for (0, 0), the default value, which MapTile treats as a blank tile.
        /// </summary>
        public bool IsZero => this.combined == 0;
    }
}
