// Stand-in for the Franca engine's EnumHelper (written from its callers).
using System;

namespace Franca
{
    public static class EnumHelper
    {
        public static T[] GetValues<T>() where T : struct, Enum
        {
            return Enum.GetValues<T>();
        }

        /// <summary>
        /// Throws when the text names no value.
        /// </summary>
        public static T Parse<T>(string value, bool ignoreCase) where T : struct, Enum
        {
            return Enum.Parse<T>(value, ignoreCase);
        }
    }
}
