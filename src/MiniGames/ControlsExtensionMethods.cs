/*
 * Caches all values of the Controls enum in one array, filled once by the static constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalsaFen.MiniGames {
	public static class ControlsExtensionMethods {
		public static readonly Controls[] ControlValues;

		static ControlsExtensionMethods() {
			ControlValues = new List<Controls>(Enum.GetValues(typeof(Controls)).Cast<Controls>()).ToArray();
		}
	}
}
