// Stand-in for the Franca engine's SizeF (written from its callers).
using System;

namespace Franca
{
    public struct SizeF : IEquatable<SizeF>
    {
        public double Width;
        public double Height;

        public SizeF(double width, double height)
        {
            this.Width = width;
            this.Height = height;
        }

        public static bool operator ==(SizeF a, SizeF b) => a.Width == b.Width && a.Height == b.Height;
        public static bool operator !=(SizeF a, SizeF b) => !(a == b);

        public bool Equals(SizeF other) => this == other;
        public override bool Equals(object obj) => obj is SizeF s && this == s;
        public override int GetHashCode() => HashCode.Combine(this.Width, this.Height);
    }
}
