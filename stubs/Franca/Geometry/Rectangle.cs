// Stand-in for the Franca engine's Rectangle (written from its callers).
using System;
using System.Collections.Generic;

namespace Franca
{
    public struct Rectangle : IEquatable<Rectangle>
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        public static readonly Rectangle Empty = new Rectangle(0, 0, 0, 0);

        public Rectangle(int x, int y, int width, int height)
        {
            this.X = x;
            this.Y = y;
            this.Width = width;
            this.Height = height;
        }

        public static Rectangle FromLTRB(int left, int top, int right, int bottom)
        {
            return new Rectangle(left, top, right - left, bottom - top);
        }

        public int Left => this.X;
        public int Top => this.Y;
        public int Right => this.X + this.Width;
        public int Bottom => this.Y + this.Height;

        public Point Location => new Point(this.X, this.Y);
        public Size Size => new Size(this.Width, this.Height);
        public Point Center => new Point(this.X + this.Width / 2, this.Y + this.Height / 2);
        public Vector2 CenterV2 => new Vector2(this.X + this.Width / 2.0, this.Y + this.Height / 2.0);

        /// <summary>Every point inside, row by row.</summary>
        public IEnumerable<Point> Points
        {
            get
            {
                for (int y = this.Top; y < this.Bottom; y++)
                {
                    for (int x = this.Left; x < this.Right; x++)
                    {
                        yield return new Point(x, y);
                    }
                }
            }
        }

        public Rectangle Inflate(int amount) => this.Inflate(amount, amount, amount, amount);
        public Rectangle Inflate(int x, int y) => this.Inflate(x, y, x, y);
        public Rectangle Inflate(int left, int top, int right, int bottom)
        {
            return FromLTRB(this.Left - left, this.Top - top, this.Right + right, this.Bottom + bottom);
        }

        public Rectangle Deflate(int amount) => this.Inflate(-amount);
        public Rectangle Deflate(int x, int y) => this.Inflate(-x, -y);

        public bool Contains(int x, int y) => x >= this.Left && x < this.Right && y >= this.Top && y < this.Bottom;
        public bool Contains(Point p) => this.Contains(p.X, p.Y);

        public bool Intersects(Rectangle r) => r.Left < this.Right && this.Left < r.Right && r.Top < this.Bottom && this.Top < r.Bottom;

        /// <summary>The overlap of two rectangles, or Empty when they do not overlap.</summary>
        public static Rectangle Intersect(Rectangle a, Rectangle b)
        {
            if (!a.Intersects(b))
            {
                return Empty;
            }
            return FromLTRB(Math.Max(a.Left, b.Left), Math.Max(a.Top, b.Top), Math.Min(a.Right, b.Right), Math.Min(a.Bottom, b.Bottom));
        }

        public static bool operator ==(Rectangle a, Rectangle b) => a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height;
        public static bool operator !=(Rectangle a, Rectangle b) => !(a == b);

        public static implicit operator RectangleF(Rectangle r) => new RectangleF(r.X, r.Y, r.Width, r.Height);

        public bool Equals(Rectangle other) => this == other;
        public override bool Equals(object obj) => obj is Rectangle r && this == r;
        public override int GetHashCode() => HashCode.Combine(this.X, this.Y, this.Width, this.Height);
        public override string ToString() => "{X:" + this.X + " Y:" + this.Y + " Width:" + this.Width + " Height:" + this.Height + "}";
    }
}
