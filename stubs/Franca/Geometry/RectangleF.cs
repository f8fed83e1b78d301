// Stand-in for the Franca engine's RectangleF (written from its callers).
using System;

namespace Franca
{
    public struct RectangleF : IEquatable<RectangleF>
    {
        public double X;
        public double Y;
        public double Width;
        public double Height;

        public static readonly RectangleF Empty = new RectangleF(0, 0, 0, 0);

        public RectangleF(double x, double y, double width, double height)
        {
            this.X = x;
            this.Y = y;
            this.Width = width;
            this.Height = height;
        }

        public static RectangleF FromLTRB(double left, double top, double right, double bottom)
        {
            return new RectangleF(left, top, right - left, bottom - top);
        }

        public double Left => this.X;
        public double Top => this.Y;
        public double Right => this.X + this.Width;
        public double Bottom => this.Y + this.Height;

        public Vector2 Location => new Vector2(this.X, this.Y);
        public Vector2 Center => new Vector2(this.X + this.Width / 2, this.Y + this.Height / 2);
        public Vector2 CenterV2 => this.Center;

        public RectangleF Inflate(double amount) => this.Inflate(amount, amount, amount, amount);
        public RectangleF Inflate(double x, double y) => this.Inflate(x, y, x, y);
        public RectangleF Inflate(double left, double top, double right, double bottom)
        {
            return FromLTRB(this.Left - left, this.Top - top, this.Right + right, this.Bottom + bottom);
        }

        public RectangleF Deflate(double amount) => this.Inflate(-amount);
        public RectangleF Deflate(double left, double top, double right, double bottom) => this.Inflate(-left, -top, -right, -bottom);

        public bool Contains(double x, double y) => x >= this.Left && x < this.Right && y >= this.Top && y < this.Bottom;
        public bool Contains(Vector2 p) => this.Contains(p.X, p.Y);

        public bool Intersects(RectangleF r) => r.Left < this.Right && this.Left < r.Right && r.Top < this.Bottom && this.Top < r.Bottom;

        public static bool operator ==(RectangleF a, RectangleF b) => a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height;
        public static bool operator !=(RectangleF a, RectangleF b) => !(a == b);

        public bool Equals(RectangleF other) => this == other;
        public override bool Equals(object obj) => obj is RectangleF r && this == r;
        public override int GetHashCode() => HashCode.Combine(this.X, this.Y, this.Width, this.Height);
    }
}
