// Stand-in for the Franca engine's PointF (written from its callers).
using System;

namespace Franca
{
    public struct PointF : IEquatable<PointF>
    {
        public double X;
        public double Y;

        public static readonly PointF Zero = new PointF(0, 0);

        public PointF(double x, double y)
        {
            this.X = x;
            this.Y = y;
        }

        public static bool operator ==(PointF a, PointF b) => a.X == b.X && a.Y == b.Y;
        public static bool operator !=(PointF a, PointF b) => !(a == b);


        public bool Equals(PointF other) => this == other;
        public override bool Equals(object obj) => obj is PointF p && this == p;
        public override int GetHashCode() => HashCode.Combine(this.X, this.Y);
    }
}
