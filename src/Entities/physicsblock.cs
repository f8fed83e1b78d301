/*
 * An immutable rectangle for physics, describing either a map tile on a given layer or an entity;
 * an entity block is marked by TileID.EntityID and a null layer, and tile blocks carry -2 as
 * EntityID. Equality and hashing use only TileID, X and Y, so size, layer and entity ID never tell
 * two blocks apart: two entity blocks at the same spot compare equal.
 */
using Franca;
using RalsaFen.Maps;
using System;

namespace RalsaFen.Entities
{
    public readonly struct PhysicsBlock : IEquatable<PhysicsBlock>
    {
        public readonly TileID TileID;
        public readonly float X;
        public readonly float Y;

        public readonly int EntityID;

        public readonly float Height;
        public readonly float Width;

        public readonly MapLayer Layer;

        public PhysicsBlock(MapLayer layer, float x, float y, TileID tile, float width = 1, float height = 1)
        {
            TileID = tile;
            X = x;
            Y = y;
            Width = width;
            Height = height;
            EntityID = -2;
            Layer = layer;
        }
        public PhysicsBlock(float x, float y, int entity, float width = 1, float height = 1)
        {
            EntityID = entity;
            X = x;
            Y = y;
            TileID = TileID.EntityID;
            Width = width;
            Height = height;
            Layer = null;
        }

        /// <summary>
        /// Built on each access from the position and size.
        /// </summary>
        public RectangleF Rect => new RectangleF(X, Y, Width, Height);

        public override bool Equals(object obj)
        {
            if (obj is PhysicsBlock other) return TileID == other.TileID && X == other.X && Y == other.Y;

            return false;
        }

        public bool Equals(PhysicsBlock other)
        {
            return TileID == other.TileID && X == other.X && Y == other.Y;
        }

        public override int GetHashCode()
        {
            // Mixes the same three fields that Equals compares, so equal blocks get equal hashes;
            // overflow wraps in the default unchecked context.
            int hashCode = -2005206849;
            hashCode = hashCode * -1521134295 + TileID.GetHashCode();
            hashCode = hashCode * -1521134295 + X.GetHashCode();
            hashCode = hashCode * -1521134295 + Y.GetHashCode();
            return hashCode;
        }

        public static bool operator ==(PhysicsBlock block1, PhysicsBlock block2)
        {
            return block1.Equals(block2);
        }

        public static bool operator !=(PhysicsBlock block1, PhysicsBlock block2)
        {
            return !(block1 == block2);
        }
    }
}
