// Stand-in for the Franca engine's string extension methods (written from their callers).
using System.Globalization;
using System.Text;
using Franca;

namespace System
{
    public static class StringExtensions
    {
        /// <summary>
        /// True for null or "", and with ignoreWhitespace also for text of only whitespace.
        /// </summary>
        public static bool IsNullOrEmpty(this string value, bool ignoreWhitespace = false)
        {
            return ignoreWhitespace ? string.IsNullOrWhiteSpace(value) : string.IsNullOrEmpty(value);
        }

        public static bool IsEmpty(this string value, bool ignoreWhitespace)
        {
            return value.IsNullOrEmpty(ignoreWhitespace);
        }

        /// <summary>
        /// The enum value the text names, or null where it names none.
        /// </summary>
        public static T? ParseEnum<T>(this string value) where T : struct, Enum
        {
            return Enum.TryParse(value, out T result) ? result : (T?)null;
        }

        public static string FormatInvariant(this string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }

        public static string StripByteOrderMark(this string value)
        {
            return value.Length > 0 && value[0] == '\uFEFF' ? value.Substring(1) : value;
        }

        public static bool TryParseNumber(this string value, out double number)
        {
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
        }

        /// <summary>
        /// A hash that is the same in every run (32-bit FNV-1a over the UTF-16 chars), unlike
        /// string.GetHashCode.
        /// </summary>
        public static int GetUniqueHash(this string value)
        {
            uint hash = 2166136261;
            foreach (char c in value)
            {
                hash = (hash ^ c) * 16777619;
            }
            return unchecked((int)hash);
        }

        /// <summary>
        /// Escapes text for use between double quotes. Both styles give valid JSON; JavaScript
        /// also escapes the line and paragraph separators, which end a JavaScript string.
        /// </summary>
        public static string Escape(this string value, StringEscapeStyle style)
        {
            var sb = new StringBuilder(value.Length + 8);
            foreach (char c in value)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < ' ' || (style == StringEscapeStyle.JavaScript && (c == '\u2028' || c == '\u2029')))
                            sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                        else
                            sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }
    }
}
