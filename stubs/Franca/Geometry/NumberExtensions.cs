// Stand-in for the Franca engine's number extension methods (written from their callers).
using System;
using System.Globalization;

namespace Franca
{
    public static class NumberExtensions
    {
        private static readonly string[] SmallInts = BuildSmallInts();

        public static int Floor(this double value) => (int)Math.Floor(value);
        public static int Round(this double value) => (int)Math.Round(value);
        public static int Clamp(this int value, int min, int max) => Calc.Clamp(value, min, max);
        public static double Clamp(this double value, double min, double max) => Calc.Clamp(value, min, max);
        public static int Wrap(this int value, int min, int max) => Calc.Wrap(value, min, max);

        /// <summary>Invariant text of an int; small values come from a table built once.</summary>
        public static string ToStringCached(this int value)
        {
            return value >= 0 && value < SmallInts.Length ? SmallInts[value] : value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>How far this elapsed time has gone through duration, see <see cref="Calc.Alpha(TimeSpan, TimeSpan, bool)"/>.</summary>
        public static double Alpha(this TimeSpan elapsed, TimeSpan duration, bool clamp = true) => Calc.Alpha(elapsed, duration, clamp);
        public static double Alpha(this TimeSpan elapsed, double seconds, bool clamp = true) => Calc.Alpha(elapsed, seconds, clamp);

        private static string[] BuildSmallInts()
        {
            var table = new string[1024];
            for (int i = 0; i < table.Length; i++)
            {
                table[i] = i.ToString(CultureInfo.InvariantCulture);
            }
            return table;
        }
    }
}

namespace System
{
    /// <summary>
    /// In namespace System, since the callers that import nothing else call it too.
    /// </summary>
    public static class InvariantExtensions
    {
        /// <summary>The value's text in the invariant culture: numbers, enums, and anything else by its ToString.</summary>
        public static string ToStringInvariant(this object value)
        {
            return value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : value?.ToString();
        }
    }
}
