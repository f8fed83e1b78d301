// Stand-in for the Franca engine's StringHelper (written from its callers).
using System;

namespace Franca
{
    public static class StringHelper
    {
        /// <summary>
        /// Compares strings ordinally, ignoring case; used for dictionaries and name checks.
        /// </summary>
        public static readonly StringComparer CaseInsensitiveComparer = StringComparer.OrdinalIgnoreCase;
    }
}
