/*
 * Builds lookup tables once per enum type T in the static constructor, so that later name-to-value
 * and value-to-name conversions become dictionary lookups instead of repeated Enum.Parse or
 * ToString calls. Each declared name is stored in case-sensitive and case-insensitive maps, both
 * to T and to its int value. If several names share one value, the name read last is the one
 * ToStringCached returns. Each underlying value must fit in an int, because Convert.ToInt32 runs
 * for every name during type initialization.
 */
using System;
using System.Collections.Generic;
using Franca;

namespace RalsaFen
{
	// Cache for enum parsing functions (Enum.Parse())
	public static class EnumStringCache<T> where T : struct, Enum
	{
		static Dictionary<T, string> enumToString;
		static Dictionary<string, T> stringToEnumCased;
		static Dictionary<string, T> stringToEnumUncased;
		static Dictionary<string, int> stringToIntCased;
		static Dictionary<string, int> stringToIntUncased;

		static EnumStringCache()
		{
			enumToString = new Dictionary<T, string>();
			stringToEnumCased = new Dictionary<string, T>();
			stringToEnumUncased = new Dictionary<string, T>(StringHelper.CaseInsensitiveComparer);
			stringToIntCased = new Dictionary<string, int>();
			stringToIntUncased = new Dictionary<string, int>(StringHelper.CaseInsensitiveComparer);
			foreach (var enumName in Enum.GetNames(typeof(T)))
			{
				if (Enum.TryParse(enumName, true, out T enumValue))
				{
					enumToString[enumValue] = enumName;
					stringToEnumCased[enumName] = enumValue;
					stringToEnumUncased[enumName] = enumValue;
					stringToIntCased[enumName] = Convert.ToInt32(enumValue);
					stringToIntUncased[enumName] = Convert.ToInt32(enumValue);
				}
			}
		}

		/// <summary>
		/// Values with no declared name, such as combined flags, miss the table, so the
		/// caller-supplied int is turned into text through StringCache instead.
		/// </summary>
		public static string ToStringCached(T e, int enumValue)
		{
			if (!enumToString.TryGetValue(e, out var enumName))
				return StringCache.ToStringCached(enumValue);
			return enumName;
		}

		/// <summary>
		/// enumName must not be null, since Dictionary.TryGetValue throws on a null key. Unknown
		/// names return fallbackValue rather than throwing as Enum.Parse would.
		/// </summary>
		public static T FromStringCached(string enumName, T fallbackValue, bool ignoreCase)
		{
			T enumValue;
			if (ignoreCase)
			{
				if (!stringToEnumUncased.TryGetValue(enumName, out enumValue))
					enumValue = fallbackValue;
			}
			else
			{
				if (!stringToEnumCased.TryGetValue(enumName, out enumValue))
					enumValue = fallbackValue;
			}
			return enumValue;
		}

		public static int IntFromStringCached(string enumName, int fallbackValue, bool ignoreCase)
		{
			int enumValue;
			if (ignoreCase)
			{
				if (!stringToIntUncased.TryGetValue(enumName, out enumValue))
					enumValue = fallbackValue;
			}
			else
			{
				if (!stringToIntCased.TryGetValue(enumName, out enumValue))
					enumValue = fallbackValue;
			}
			return enumValue;
		}
	}
}
