/*
 * Expands [[NAME]] macros in UI strings into the text of the current input bindings, using
 * keyboard or gamepad glyphs according to Core.ControllerType. Results are memoized at two levels:
 * whole processed strings by text and controller type, and single bind texts per controller
 * family, plus the right-strafe text. Nothing else here clears these caches, so after bindings or
 * the format strings change, InvalidateCache is needed to avoid stale text.
 */
using System;
using System.Collections.Generic;
using Franca;
using Franca.Localization;

namespace RalsaFen
{
	public static class StringMacros
	{
		/// <summary>
		/// Both formats are mutable statics; processed strings that already used them stay cached
		/// until InvalidateCache.
		/// </summary>
		[Localizable(true, "Key format for two possible keys or buttons, i.e. '[X] or [Y]'")]
		public static string TwoKeyOrFormat = "{0} or {1}";

		[Localizable(true, "Instructs user to toggle fullscreen, where {0} is the key combination")]
		public static string FullscreenText = "Fullscreen {0}";

		/// <summary>
		/// Cache key that pairs the raw string with the controller type, so the same text gets
		/// separate entries for keyboard and gamepad; equality and hashing both use exactly these
		/// two fields.
		/// </summary>
		private struct MacroKey : IEquatable<MacroKey>
		{
			public readonly string Text;
			public readonly ControllerType Type;

			public MacroKey(string text, ControllerType type)
			{
				Text = text;
				Type = type;
			}

			public override bool Equals(object obj)
			{
				if (obj is MacroKey other)
				{
					return Text == other.Text && Type == other.Type;
				}

				return false;
			}

			public bool Equals(MacroKey other)
			{
				return Text == other.Text && Type == other.Type;
			}

			public override int GetHashCode()
			{
				unchecked
				{
					var hashCode = 467094139;
					hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Text);
					hashCode = hashCode * -1521134295 + Type.GetHashCode();
					return hashCode;
				}
			}

			public static bool operator ==(MacroKey left, MacroKey right) => left.Equals(right);
			public static bool operator !=(MacroKey left, MacroKey right) => !(left == right);
		}

		private static Dictionary<MacroKey, string> cache = new Dictionary<MacroKey, string>();
		private static Dictionary<BindType, string> kbBindCache = new Dictionary<BindType, string>();
		private static Dictionary<BindType, string> gpBindCache = new Dictionary<BindType, string>();
		private static string strafeRightCache;

		public static void InvalidateCache()
		{
			cache.Clear();
			kbBindCache.Clear();
			gpBindCache.Clear();
			strafeRightCache = null;
		}

		public static string ProcessBinds(this string str)
		{
			// Nothing to replace
			if (!str.Contains("[["))
				return str;

			// The key is built from the unprocessed input before str is reassigned, so later
			// lookups of the same source text hit the cache.
			var key = new MacroKey(str, Core.ControllerType);
			if (cache.TryGetValue(key, out var final))
				return final;

			// Every replacement value is computed on each uncached call, even for tokens absent
			// from the string, which fills the per-bind caches. With Left as A and Right as D,
			// [[MOVEMENT]] gives "AD" with no separator; with Special as X and Alt as Y,
			// [[ATTACK]] gives "X or Y" under the default format.
			str = str
				.Replace("[[MAIN]]", GetBindText(BindType.Main))
				.Replace("[[ALT]]", GetBindText(BindType.Alt))
				.Replace("[[MOVEMENT]]", $"{GetBindText(BindType.Left)}{GetBindText(BindType.Right)}")
				.Replace("[[UP]]", GetBindText(BindType.Up))
				.Replace("[[LEFT]]", GetBindText(BindType.Left))
				.Replace("[[DOWN]]", GetBindText(BindType.Down))
				.Replace("[[RIGHT]]", GetBindText(BindType.Right))
				.Replace("[[RUNGRAB]]", GetBindText(BindType.Alt))
				.Replace("[[JUMP]]", GetBindText(BindType.Main))
				.Replace("[[SPECIAL]]", GetBindText(BindType.Special))
				.Replace("[[ATTACK]]", string.Format(TwoKeyOrFormat, GetBindText(BindType.Special), GetBindText(BindType.Alt)))
				.Replace("[[CROUCH]]", GetBindText(BindType.Down))
				.Replace("[[ENTERLEVEL]]", GetBindText(BindType.Main))
				.Replace("[[SWAPCHAR]]", GetBindText(BindType.Special))
				.Replace("[[FULLSCREEN]]", GetFullscreenText())
				.Replace("[[USE]]", GetBindText(BindType.Accept))
				.Replace("[[RECYCLE]]", GetBindText(BindType.Menu3))
				.Replace("[[ACCEPT]]", GetBindText(BindType.Accept))
				.Replace("[[MENUUP]]", GetBindText(BindType.MenuUp))
				.Replace("[[MENULEFT]]", GetBindText(BindType.MenuLeft))
				.Replace("[[MENUDOWN]]", GetBindText(BindType.MenuDown))
				.Replace("[[MENURIGHT]]", GetBindText(BindType.MenuRight))
				.Replace("[[CANCEL]]", GetBindText(BindType.Cancel))
				.Replace("[[MENU3]]", GetBindText(BindType.Menu3))
				.Replace("[[SKIPSCENE]]", GetBindText(BindType.OpenMenu))
				.Replace("[[OWINVENTORY]]", GetBindText(BindType.OpenInventory))
				.Replace("[[OWMENU]]", GetBindText(BindType.OpenMenu))
				.Replace("[[INGAMEINVENTORY]]", GetBindText(BindType.OpenInventory))
				.Replace("[[INGAMEMENU]]", GetBindText(BindType.OpenMenu))
				.Replace("[[DISEMBARK]]", GetBindText(BindType.Special))
                .Replace("[[DISEMBARK2]]", $"{GetBindText(BindType.Special)}/{GetBindText(BindType.Main)}")
				.Replace("[[INTERACT]]", GetBindText(BindType.Alt))
				.Replace("[[QUITMINIGAME]]", $"{GetBindText(BindType.OpenMenu)}+{GetBindText(BindType.OpenInventory)}")
				.Replace("[[STRAFELEFT]]", GetBindText(BindType.Alt))
				.Replace("[[STRAFERIGHT]]", GetRightStrafeText())
				.Replace("[[BR]]", "\n");

			// The finished string is stored even when it contains "[unbound]", so a later binding
			// change shows up only after InvalidateCache.
			cache[key] = str;
			return str;
		}

		/// <summary>
		/// Keyboard uses the Special bind text directly. On gamepad, the right shoulder glyph is
		/// used if Special includes that button, otherwise the primary Special text; either result
		/// goes into strafeRightCache, and an empty result is looked up again next time.
		/// </summary>
		private static string GetRightStrafeText()
		{
			if (Core.ControllerType == ControllerType.Keyboard)
				return GetBindText(BindType.Special);
			if (!string.IsNullOrEmpty(strafeRightCache))
				return strafeRightCache;

			if (GpBindings.CurrentBindings.TryGetValue(BindType.Special, out var list))
			{
				foreach (var e in list)
				{
					if (e.HasValue && e.Value == GamepadButtons.RightShoulder)
					{
						strafeRightCache = GpBindings.GetGpButtonChar(e.Value);
						return strafeRightCache;
					}
				}
			}

			strafeRightCache = GetBindText(BindType.Special);
			return strafeRightCache;
		}

		/// <summary>
		/// Not cached: joins the LeftAlt and Enter glyphs, or the gamepad Alt and Enter texts, with
		/// no separator, and puts the words Alt or Enter in place of any null part.
		/// </summary>
		private static string GetFullscreenText()
		{
			if (Core.ControllerType == ControllerType.Keyboard)
				return string.Format(FullscreenText, $"{KbBindings.GetKeyChar(Key.LeftAlt) ?? "Alt"}{KbBindings.GetKeyChar(Key.Enter) ?? "Enter"}");
			else
				return string.Format(FullscreenText, $"{GpBindings.Alt ?? "Alt"}{GpBindings.Enter ?? "Enter"}");
		}

		public static string GetDPadText()
		{
			if (Core.ControllerType == ControllerType.Keyboard)
				return KbBindings.GetMovement();
			else
				return GpBindings.GetMovement();
		}

		/// <summary>
		/// Looks up the primary bind for the active controller family and caches its glyph per bind
		/// type; an unbound type returns "[unbound]" without caching, so it is checked again on the
		/// next call.
		/// </summary>
		static string GetBindText(BindType type)
		{
			if (Core.ControllerType == ControllerType.Keyboard)
			{
				if (!kbBindCache.TryGetValue(type, out var k))
				{
					var input = Core.Container.Input;
					var keyTmp = KbBindings.GetPrimary(type);
					if (keyTmp == null)
						return "[unbound]";

					kbBindCache[type] = k = KbBindings.GetKeyChar(keyTmp.Value, input);
				}

				return k;
			}
			else
			{
				if (!gpBindCache.TryGetValue(type, out var k))
				{
					var list = GpBindings.CurrentBindings[type];
					var keyTmp = GpBindings.GetPrimary(type);
					if (keyTmp == null)
						return "[unbound]";

					gpBindCache[type] = k = GpBindings.GetGpButtonChar(keyTmp.Value);
				}

				return k;
			}
		}
	}
}
