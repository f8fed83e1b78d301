/*
 * An immutable pair of consecutive path nodes, with the pixel distance between them computed once
 * at construction using the current node's path type.
 */
using Franca;
using RalsaFen.Maps;
using RalsaFen.Sprites;
using System;

namespace RalsaFen.Entities
{
    public readonly struct PathState
    {
        public PathState(PathNode cur, PathNode next)
        {
            Cur = cur;
            Next = next;
            DistPixels = CalcDistance(Cur.Position, Next.Position, Cur.Type) * Core.TileSize;
        }

        public readonly PathNode Cur;
        public readonly PathNode Next;
        public readonly double DistPixels;

        public static double CalcDistance(Vector2 cur, Vector2 next, PathType type)
        {
            var direction = next - cur;

            // For a circle segment, pi/2 * sqrt((dx² + dy²) / 2) is exact when dx = dy = r, giving
            // pi/2 * r; for dx = 3 and dy = 4 it gives about 5.55 tiles.
            if (type == PathType.CircleX || type == PathType.CircleY)
            {
                // calculate an approximated how far the quarter circle actually is
                return (Math.PI / 2d * Math.Sqrt((direction.X * direction.X + direction.Y * direction.Y) / 2d));
            }

            return direction.Length();
        }

        /// <summary>
        /// Both nodes sit at the origin, so DistPixels is 0; the value is built once and shared.
        /// </summary>
        static readonly PathState none = new PathState(new PathNode(-1, Vector2.Zero, -1, PathType.Default, 0), new PathNode(-1, Vector2.Zero, -1, PathType.Default, 0));
        public static PathState None => none;
    }
}
