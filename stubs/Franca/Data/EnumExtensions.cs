// Stand-in for the Franca engine's enum extension methods (written from their callers).
namespace System
{
    public static class EnumNameExtensions
    {
        /// <summary>
        /// The name of the value, or its number when it has no name.
        /// </summary>
        public static string GetName<T>(this T value) where T : struct, Enum
        {
            return Enum.GetName(value) ?? value.ToString();
        }
    }
}
