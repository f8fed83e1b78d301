// The game's string formatting helpers, over EnumStringCache<T>.
using System;
using System.Globalization;
using Franca;

namespace RalsaFen
{
    public static class StringCache
    {
        /// <summary>
        /// Uses the invariant culture, so numbers format the same on every machine; unused
        /// arguments stay null and print as empty text, and placeholders beyond {3} throw
        /// FormatException.
        /// </summary>
        public static string Format(string format, object args0, object args1 = null, object args2 = null, object args3 = null)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args0, args1, args2, args3);
        }

        public static string ToStringCached(int value)
        {
            return value.ToStringCached();
        }

        /// <summary>
        /// The value is argument 0 of the format, so "{0:D3}" with 7 gives "007".
        /// </summary>
        public static string ToStringCached(this int value, string format)
        {
            return string.Format(CultureInfo.InvariantCulture, format, value);
        }

        public static string ToStringCached(this Version value)
        {
            return value.ToString();
        }

        /// <summary>
        /// Convert.ToInt32 throws OverflowException for an enum value outside the int range, such
        /// as a uint member above int.MaxValue.
        /// </summary>
        public static string ToStringCached<T>(this T e) where T : struct, Enum
        {
            return EnumStringCache<T>.ToStringCached(e, Convert.ToInt32(e));
        }

        /// <summary>
        /// The caller supplies the number directly, skipping that conversion, so it should match e.
        /// </summary>
        public static string ToStringCached<T>(this T e, int enumValue) where T : struct, Enum
        {
            return EnumStringCache<T>.ToStringCached(e, enumValue);
        }

        public static T FromStringCached<T>(this string enumName, T fallbackValue, bool ignoreCase = false) where T : struct, Enum
        {
            return EnumStringCache<T>.FromStringCached(enumName, fallbackValue, ignoreCase);
        }
    }
}
