// Stand-in for the Franca engine's Point (written from its callers).
using System;

namespace Franca
{
    public struct Point : IEquatable<Point>
    {
        public int X;
        public int Y;

        public static readonly Point Zero = new Point(0, 0);

        public Point(int x, int y)
        {
            this.X = x;
            this.Y = y;
        }

        public static bool operator ==(Point a, Point b) => a.X == b.X && a.Y == b.Y;
        public static bool operator !=(Point a, Point b) => !(a == b);

        public static implicit operator Vector2(Point p) => new Vector2(p.X, p.Y);
        public static explicit operator PointF(Point p) => new PointF(p.X, p.Y);

        public bool Equals(Point other) => this == other;
        public override bool Equals(object obj) => obj is Point p && this == p;
        public override int GetHashCode() => HashCode.Combine(this.X, this.Y);
        public override string ToString() => "{X:" + this.X + " Y:" + this.Y + "}";
    }
}
