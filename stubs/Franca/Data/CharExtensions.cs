// Stand-in for the Franca engine's char extension methods (written from their callers).
namespace Franca
{
    public static class CharExtensions
    {
        /// <summary>True for the ASCII digits '0' to '9' only.</summary>
        public static bool IsDigit(this char c)
        {
            return c >= '0' && c <= '9';
        }

        /// <summary>True for 'a' to 'z' and 'A' to 'Z'.</summary>
        public static bool IsAsciiLetter(this char c)
        {
            return char.IsAsciiLetter(c);
        }

        public static bool IsWhiteSpace(this char c)
        {
            return char.IsWhiteSpace(c);
        }
    }
}
