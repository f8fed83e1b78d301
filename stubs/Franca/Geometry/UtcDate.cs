// Stand-in for the Franca engine's UtcDate (written from its callers).
using System;
using System.Globalization;

namespace Franca
{
    /// <summary>A point in time in UTC, written and read as "yyyy-MM-dd HH:mm:ss.fff".</summary>
    public struct UtcDate : IEquatable<UtcDate>
    {
        private const string Format = "yyyy-MM-dd HH:mm:ss.fff";

        private readonly DateTime value;

        public UtcDate(DateTime value)
        {
            this.value = value.ToUniversalTime();
        }

        /// <summary>The current time, to the millisecond so that it reads back equal from its text.</summary>
        public static UtcDate Now
        {
            get
            {
                long ticks = DateTime.UtcNow.Ticks;
                return new UtcDate(new DateTime(ticks - ticks % TimeSpan.TicksPerMillisecond, DateTimeKind.Utc));
            }
        }

        public static bool TryParse(string s, out UtcDate date)
        {
            if (DateTime.TryParseExact(s, Format, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out DateTime d)
                || DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out d))
            {
                date = new UtcDate(d);
                return true;
            }
            date = default;
            return false;
        }

        public override string ToString() => this.value.ToString(Format, CultureInfo.InvariantCulture);

        public static explicit operator DateTime(UtcDate d) => DateTime.SpecifyKind(d.value, DateTimeKind.Utc);

        public static bool operator ==(UtcDate a, UtcDate b) => a.value == b.value;
        public static bool operator !=(UtcDate a, UtcDate b) => a.value != b.value;
        public static bool operator <(UtcDate a, UtcDate b) => a.value < b.value;
        public static bool operator >(UtcDate a, UtcDate b) => a.value > b.value;

        public bool Equals(UtcDate other) => this == other;
        public override bool Equals(object obj) => obj is UtcDate d && this == d;
        public override int GetHashCode() => this.value.GetHashCode();
    }
}
