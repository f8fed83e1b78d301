using System;
using System.Collections.Generic;

namespace GeneratedLocalization
{
    public static class TextMap
    {
        static TextMap()
        {
            textMap = new Dictionary<string, Func<string>>(StringComparer.OrdinalIgnoreCase);
        }

        public static Func<string> GetTextGetter(string identifier)
        {
            if (!textMap.TryGetValue(identifier, out var getter))
                return null;
            return getter;
        }

        private static Dictionary<string, Func<string>> textMap;
    }
}
