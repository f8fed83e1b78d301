// Stand-in for the Franca engine's Calc (written from its callers).
using System;
using System.Globalization;

namespace Franca
{
    public static class Calc
    {
        public const double PI = Math.PI;
        public const double DegToRad = Math.PI / 180.0;

        public static int Clamp(int value, int min, int max) => value < min ? min : (value > max ? max : value);
        public static double Clamp(double value, double min, double max) => value < min ? min : (value > max ? max : value);

        public static double Min(double a, double b) => Math.Min(a, b);
        public static double Max(double a, double b) => Math.Max(a, b);

        public static double Lerp(double from, double to, double t) => from + (to - from) * t;

        /// <summary>
        /// How far value has gone through duration, 0 to 1 when clamped. A zero duration counts
        /// as finished.
        /// </summary>
        public static double Alpha(double value, double duration, bool clamp = true)
        {
            double a = duration == 0 ? 1.0 : value / duration;
            return clamp ? Clamp(a, 0, 1) : a;
        }

        public static double Alpha(TimeSpan elapsed, TimeSpan duration, bool clamp = true)
        {
            return Alpha(elapsed.TotalSeconds, duration.TotalSeconds, clamp);
        }

        public static double Alpha(TimeSpan elapsed, double seconds, bool clamp = true)
        {
            return Alpha(elapsed.TotalSeconds, seconds, clamp);
        }

        /// <summary>Modulo whose result has the sign of the divisor: Mod(-1, 3) is 2.</summary>
        public static int Mod(int value, int divisor)
        {
            int r = value % divisor;
            return r != 0 && (r < 0) != (divisor < 0) ? r + divisor : r;
        }

        public static double Mod(double value, double divisor)
        {
            double r = value % divisor;
            return r != 0 && (r < 0) != (divisor < 0) ? r + divisor : r;
        }

        public static int Wrap(int value, int max) => Mod(value, max);
        public static int Wrap(int value, int min, int max) => min + Mod(value - min, max - min);
        public static double Wrap(double value, double min, double max) => min + Mod(value - min, max - min);

        public static int Floor(double value) => (int)Math.Floor(value);
        public static int Ceiling(double value) => (int)Math.Ceiling(value);
        public static int Round(double value) => (int)Math.Round(value);
        public static double Truncate(double value) => Math.Truncate(value);

        /// <summary>Rounds to a number of decimal places.</summary>
        public static double RoundF(double value, int decimals) => Math.Round(value, decimals);

        /// <summary>A sine wave moved into 0 to 1, starting at 0.5.</summary>
        public static double Wave(double x) => (Math.Sin(x) + 1.0) / 2.0;

        public static double Wave(TimeSpan time, double speed) => Wave(time.TotalSeconds * speed);

        public static float WaveF(TimeSpan time, float speed) => (float)Wave(time, speed);

        /// <summary>Moves value towards target, closing the gap by e^(-rate) per second.</summary>
        public static double ExpDecay(double value, double target, double rate, TimeSpan elapsed)
        {
            return target + (value - target) * Math.Exp(-rate * elapsed.TotalSeconds);
        }

        public static bool IsPowerOfTwo(int value) => value > 0 && (value & (value - 1)) == 0;

        /// <summary>Blends four corner values by a position in the unit square (Y grows downward).</summary>
        public static double Bilinear(Vector2 at, double topLeft, double topRight, double bottomLeft, double bottomRight)
        {
            return Lerp(Lerp(topLeft, topRight, at.X), Lerp(bottomLeft, bottomRight, at.X), at.Y);
        }

        /// <summary>The offset that places length inside a span of z1.</summary>
        public static double Center(double z1, double length, CenterOptions centerOptions = CenterOptions.TowardsStart)
        {
            double half = (z1 - length) / 2.0;
            switch (centerOptions)
            {
                case CenterOptions.Start:
                    return 0;
                case CenterOptions.Finish:
                    return z1 - length;
                case CenterOptions.TowardsEnd:
                case CenterOptions.BelowCenter:
                    return Math.Ceiling(half);
                default:
                    return Math.Floor(half);
            }
        }

        public static bool TryParseInt(string s, out int value)
        {
            return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }

        public static bool TryParseNumber(string s, out double value)
        {
            return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }
    }
}
