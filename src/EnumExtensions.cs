/*
 * Extension shortcuts that route enum-to-JSON and JSON-to-enum conversion through the per-type
 * EnumJsonCache.
 */
using Franca;
using System;

namespace RalsaFen
{
    public static class EnumExtensions
    {
        public static JVal ToJson<T>(this T e, int enumValue) where T : struct, Enum
        {
            return EnumJsonCache<T>.ToJson(e, enumValue);
        }
        public static int ToEnum<T>(this JVal value, int fallbackValue, bool ignoreCase = true) where T : struct, Enum
        {
            return EnumJsonCache<T>.FromJson(value, fallbackValue, ignoreCase);
        }
    }
}
