/*
 * Tracks scaled game and real clocks plus named custom timers. Update scales each incoming delta,
 * adds it to the running Game or Real total and keeps the scaled delta as the latest elapsed
 * value. Custom timers are created at zero on first use by name and hold a running total and last
 * increment as a TimeEntry.
 */
using System;
using System.Collections.Generic;
using Franca;

namespace RalsaFen
{
	public readonly struct TimeEntry
	{
		public readonly TimeSpan Total;
		public readonly TimeSpan Elapsed;
		public TimeEntry(TimeSpan total, TimeSpan elapsed)
		{
			Total = total;
			Elapsed = elapsed;
		}

		private static readonly TimeEntry zero = new TimeEntry(TimeSpan.Zero, TimeSpan.Zero);
		public static TimeEntry Zero => zero;
	}

	public static class Time
	{
		public static double GameScale = 1.0;
		public static double RealScale = 1.0;

		public static TimeSpan Game { get; private set; }
		public static TimeSpan Real { get; private set; }
		public static TimeSpan GameElapsed { get; private set; }
		public static TimeSpan RealElapsed { get; private set; }

		private static Dictionary<string, TimeEntry> customTimes = new Dictionary<string, TimeEntry>();

		public static void Update(TimeSpan gameElapsed, TimeSpan realElapsed)
		{
			// With GameScale 0.5, a 16 ms delta adds 8 ms to Game and sets GameElapsed to 8 ms.
			gameElapsed = gameElapsed.Multiply(GameScale);
			realElapsed = realElapsed.Multiply(RealScale);
			Game += gameElapsed;
			Real += realElapsed;
			GameElapsed = gameElapsed;
			RealElapsed = realElapsed;
		}

		public static void ResetCustomAll()
		{
			// Copies the keys into a list first, so entries are rewritten without iterating the
			// live key collection.
			foreach (var type in new List<string>(customTimes.Keys))
			{
				customTimes[type] = TimeEntry.Zero;
			}
		}

		public static void ResetCustom(string type)
		{
			customTimes[type] = TimeEntry.Zero;
		}

		public static void UpdateCustom(string type, TimeSpan elapsed)
		{
			if (!customTimes.TryGetValue(type, out var entry))
				customTimes[type] = entry = TimeEntry.Zero;
			customTimes[type] = new TimeEntry(entry.Total + elapsed, elapsed);
		}

		/// <summary>
		/// Reading an unknown name also inserts a zero entry, so that name is then included by
		/// ResetCustomAll.
		/// </summary>
		public static TimeEntry GetCustom(string type)
		{
			if (!customTimes.TryGetValue(type, out var entry))
				customTimes[type] = entry = TimeEntry.Zero;
			return entry;
		}
	}
}
