// Stand-in for the Franca engine's VectorMath (written from its callers).
using System;

namespace Franca
{
    public static class VectorMath
    {
        /// <summary>Rotates a vector by an angle in radians.</summary>
        public static Vector2 RotateVector(Vector2 v, double radians)
        {
            double c = Math.Cos(radians);
            double s = Math.Sin(radians);
            return new Vector2(v.X * c - v.Y * s, v.X * s + v.Y * c);
        }

        /// <summary>The unsigned angle, 0 to pi, between two unit vectors.</summary>
        public static double AbsAngleBetweenUnit(Vector2 a, Vector2 b)
        {
            return Math.Acos(Math.Clamp(a.X * b.X + a.Y * b.Y, -1.0, 1.0));
        }
    }
}
