// Stand-in for the Franca engine's Size (written from its callers).
using System;

namespace Franca
{
    public struct Size : IEquatable<Size>
    {
        public int Width;
        public int Height;

        public Size(int width, int height)
        {
            this.Width = width;
            this.Height = height;
        }

        public static bool operator ==(Size a, Size b) => a.Width == b.Width && a.Height == b.Height;
        public static bool operator !=(Size a, Size b) => !(a == b);

        public bool Equals(Size other) => this == other;
        public override bool Equals(object obj) => obj is Size s && this == s;
        public override int GetHashCode() => HashCode.Combine(this.Width, this.Height);
    }
}
