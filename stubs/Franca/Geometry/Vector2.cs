// Stand-in for the Franca engine's Vector2 (written from its callers).
using System;
using System.Globalization;

namespace Franca
{
    public struct Vector2 : IEquatable<Vector2>
    {
        public double X;
        public double Y;

        public static readonly Vector2 Zero = new Vector2(0, 0);
        public static readonly Vector2 One = new Vector2(1, 1);
        public static readonly Vector2 UnitX = new Vector2(1, 0);
        public static readonly Vector2 UnitY = new Vector2(0, 1);

        public Vector2(double x, double y)
        {
            this.X = x;
            this.Y = y;
        }

        /// <summary>A vector with both components set to value.</summary>
        public Vector2(double value)
        {
            this.X = value;
            this.Y = value;
        }

        public double Length()
        {
            return Math.Sqrt(this.X * this.X + this.Y * this.Y);
        }

        public double LengthSquared()
        {
            return this.X * this.X + this.Y * this.Y;
        }

        /// <summary>Returns this vector scaled to length 1; a zero vector gives NaN.</summary>
        public Vector2 Normalize()
        {
            double len = this.Length();
            return new Vector2(this.X / len, this.Y / len);
        }

        /// <summary>The angle of this vector from +X in radians, -pi to pi.</summary>
        public double GetRotation()
        {
            return Math.Atan2(this.Y, this.X);
        }

        /// <summary>The unsigned angle, 0 to pi, between this vector and another.</summary>
        public double AbsAngleBetween(Vector2 other)
        {
            return VectorMath.AbsAngleBetweenUnit(this.Normalize(), other.Normalize());
        }

        public Vector2 Floor()
        {
            return new Vector2(Math.Floor(this.X), Math.Floor(this.Y));
        }

        public Vector2 Round()
        {
            return new Vector2(Math.Round(this.X), Math.Round(this.Y));
        }

        public static Vector2 Lerp(Vector2 from, Vector2 to, double t)
        {
            return new Vector2(from.X + (to.X - from.X) * t, from.Y + (to.Y - from.Y) * t);
        }

        /// <summary>A unit vector in a random direction.</summary>
        public static Vector2 Random(System.Random rng)
        {
            double angle = rng.NextDouble() * 2 * Math.PI;
            return new Vector2(Math.Cos(angle), Math.Sin(angle));
        }

        public string ToStringInvariant()
        {
            return "{X:" + this.X.ToString(CultureInfo.InvariantCulture) + " Y:" + this.Y.ToString(CultureInfo.InvariantCulture) + "}";
        }

        public override string ToString()
        {
            return this.ToStringInvariant();
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.X + b.X, a.Y + b.Y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.X - b.X, a.Y - b.Y);
        public static Vector2 operator -(Vector2 a) => new Vector2(-a.X, -a.Y);
        public static Vector2 operator *(Vector2 a, Vector2 b) => new Vector2(a.X * b.X, a.Y * b.Y);
        public static Vector2 operator *(Vector2 a, double s) => new Vector2(a.X * s, a.Y * s);
        public static Vector2 operator *(double s, Vector2 a) => new Vector2(a.X * s, a.Y * s);
        public static Vector2 operator /(Vector2 a, double s) => new Vector2(a.X / s, a.Y / s);
        public static bool operator ==(Vector2 a, Vector2 b) => a.X == b.X && a.Y == b.Y;
        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);

        public static explicit operator Point(Vector2 v) => new Point((int)v.X, (int)v.Y);
        public static implicit operator Vector2((double X, double Y) t) => new Vector2(t.X, t.Y);

        /// <summary>A rectangle of no size at the point.</summary>
        public static implicit operator RectangleF(Vector2 v) => new RectangleF(v.X, v.Y, 0, 0);

        public bool Equals(Vector2 other) => this == other;
        public override bool Equals(object obj) => obj is Vector2 v && this == v;
        public override int GetHashCode() => HashCode.Combine(this.X, this.Y);
    }
}
