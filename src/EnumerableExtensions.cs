/*
 * Builds a dictionary from key-value pairs; when a key repeats, the later pair's value overwrites
 * the earlier one.
 */
using System.Collections.Generic;

namespace RalsaFen
{
public static class EnumerableExtensions
{
	public static Dictionary<TKey, TValue> ToDictionary<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> enumerable)
	{
		var ret = new Dictionary<TKey, TValue>();
		foreach (var kv in enumerable) {
			ret[kv.Key] = kv.Value;
		}
		return ret;
	}
}

}
