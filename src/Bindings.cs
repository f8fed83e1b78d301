/*
 * Holds binding logic shared by keyboard and gamepad bindings, generic over the button enum.
 * Current binds live in a dictionary from BindType to a list of slots, where a null slot is empty,
 * and the same slots are mirrored into JSON under the device config root; Rebind writes both. Bind
 * swaps a button away from a same-category bind that already uses it, and Bind and Unbind refuse
 * to empty a crucial bind's last slot.
 */
using Franca;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RalsaFen
{
	public static class Bindings
	{
		/// <summary>
		/// These binds must keep at least one button: Unbind refuses to clear the last one unless
		/// forced, and Bind refuses to take it away when there is nothing to swap back.
		/// </summary>
		public static readonly List<BindType> CrucialBinds = 
			new List<BindType> { 
					BindType.Up, BindType.Left, BindType.Down, BindType.Right		,	//Movement
					BindType.Main, BindType.Alt, BindType.Special					,	//Actions
					BindType.OpenMenu, BindType.OpenInventory						,	//Menu/Game navigation
					BindType.MenuUp, BindType.MenuLeft								,	//Menu navigation
					BindType.MenuDown, BindType.MenuRight							,	//Menu navigation
					BindType.Accept, BindType.Cancel								,	//Menu navigation
					BindType.Menu3													,	//Menu navigation
				};	//Cannot be removed if no other binds are set

		private static StringBuilder debugStr;

		/// <summary>
		/// Asks the gamepad or keyboard table depending on the device; an event with no button for
		/// its device is never primary.
		/// </summary>
		public static bool IsPrimary(BindType bind, GameInput e)
		{
			if (e.Device == InputDevice.Gamepad && e.GamepadButton.HasValue)
				return GpBindings.IsPrimary(bind, e.GamepadButton.Value);
			if (e.Device == InputDevice.Keyboard && e.KeyboardButton != null)
				return KbBindings.IsPrimary(bind, e.KeyboardButton);
			return false;
		}

		public delegate int EnumToIntDelegate<TEnum>(TEnum value) where TEnum : struct, Enum;

		/// <summary>
		/// Writes one slot to both stores, padding each with nulls up to index; named enum values
		/// are saved by name and any other value by its number.
		/// </summary>
		internal static void Rebind<TEnum>(
			Dictionary<BindType, List<TEnum?>> currentBinds, TEnum[] namedValues, EnumToIntDelegate<TEnum> toInt, JVal keyBinds, BindType type, TEnum? button, int index)
			where TEnum : struct, Enum
		{
			var keyName = StringCache.ToStringCached(type, (int)type);

			//Update button data
			var bindData = keyBinds[keyName];
			bindData = EnsureCount(bindData, index + 1);
			keyBinds[keyName] = bindData;
			if (button != null)
			{
				//isNamedValue
				if (namedValues.Contains(button.Value))
					bindData[index] = new JVal(StringCache.ToStringCached(button.Value, toInt(button.Value)));
				else
					bindData[index] = new JVal(toInt(button.Value));
			}
			else
			{
				bindData[index] = JVal.Null;
			}

			//Update current data
			var list = GetBinds(currentBinds, type);
			EnsureCount(ref list, index + 1);
			list[index] = button;
		}

		/// <summary>
		/// Example: binding B to Up slot 1 while Jump slot 0 holds B gives Jump Up's old slot-1
		/// button, a swap. If Up slot 1 was empty and B is Jump's only button, the bind fails with
		/// failedBind Main. Buttons are compared by toInt, and if several slots clash only the last
		/// one found is swapped.
		/// </summary>
		internal static bool Bind<TEnum>(
			Dictionary<BindType, List<TEnum?>> currentBinds,
			TEnum[] namedValues, EnumToIntDelegate<TEnum> toInt,
			string jkeyName, TEnum button, BindType type, int index, out BindType failedBind)
			where TEnum : struct, Enum
		{
			var binds = GetBinds(currentBinds, type);
			EnsureCount(ref binds, index + 1);

			BindType? oldType = null;
			var oldSlot = 0;
			foreach (var pair in currentBinds)
			{
				var key = pair.Key;
				var list = pair.Value;
				if (list != null && key.GetCategory() == type.GetCategory())
				{
					var sameType = key == type;
					for (var i = 0; i < pair.Value.Count; i++)
					{
						// Skips the slot being rebound, so pressing its current button again is
						// not a clash.
						if (sameType && index == i) continue;
						var b = list[i];
						if (b != null && toInt(b.Value) == toInt(button))
						{
							if (binds[index] == null && CrucialBinds.Contains(key) && GetBindCount(pair.Value) == 1 && !sameType)
							{
								failedBind = key;
								return false;
							}

							oldType = key;
							oldSlot = i;
						}
					}
				}
			}

			// Read before the first Rebind overwrites it, because this is what the clashing slot
			// receives.
			var oldBtn = binds[index];
			Rebind(
				currentBinds, namedValues, toInt,
				DeviceConfig.ConfigRoot[jkeyName],
				type, button, index
			);
			if (oldType != null)
				Rebind(
					currentBinds, namedValues, toInt,
					DeviceConfig.ConfigRoot[jkeyName],
					oldType.Value, oldBtn, oldSlot
				);
			failedBind = BindType.Up;
			return true;
		}

		internal static bool Unbind<TEnum>(
			Dictionary<BindType, List<TEnum?>> currentBinds,
			TEnum[] namedValues, EnumToIntDelegate<TEnum> toInt,
			string jkeyName, BindType type, int index, bool forceIfCrucial = false)
			where TEnum : struct, Enum
		{
			var binds = GetBinds(currentBinds, type);
			EnsureCount(ref binds, index + 1);

			var btn = binds[index];
			// Clearing an empty slot counts as success.
			if (btn == null) return true;
			if (!forceIfCrucial && CrucialBinds.Contains(type) && GetBindCount(binds) == 1)
				return false;

			Rebind(
				currentBinds, namedValues, toInt,
				DeviceConfig.ConfigRoot[jkeyName],
				type, null, index
			);
			
			return true;
		}

		/// <summary>
		/// Unlike Rebind, every default is saved by name; a type with no default list, or a null
		/// one, gets no key.
		/// </summary>
		internal static JVal CreateDefaultJson<TEnum>(Dictionary<BindType, List<TEnum>> defaultBinds, EnumToIntDelegate<TEnum> toInt)
			where TEnum : struct, Enum
		{
			var keyJson = JVal.NewObject();
			foreach (var type in BindTypeExtensions.EnumValues)
			{
				var name = StringCache.ToStringCached(type, (int)type);
				if (defaultBinds.ContainsKey(type) && defaultBinds[type] != null)
				{
					var jarray = JVal.NewArray();
					foreach (var value in defaultBinds[type])
					{
						jarray.Add(new JVal(StringCache.ToStringCached(value, toInt(value))));
					}
					keyJson[name] = jarray;
				}
			}

			return keyJson;
		}

		/// <summary>
		/// On a miss, an empty list is stored in the dictionary, so writes through the returned
		/// list persist.
		/// </summary>
		internal static List<TEnum?> GetBinds<TEnum>(Dictionary<BindType, List<TEnum?>> currentBinds, BindType type)
			where TEnum : struct, Enum
		{
			if (!currentBinds.TryGetValue(type, out var binds))
				currentBinds[type] = binds = new List<TEnum?>();
			return binds;
		}

		internal static int GetBindCount<TEnum>(List<TEnum?> binds)
			where TEnum : struct, Enum
		{
			int bindCount = 0;
			if (binds == null) return bindCount;
			foreach (var b in binds)
				if (b != null)
					bindCount++;
			return bindCount;
		}

		/// <summary>
		/// Throws if the root is not a JSON object. Any BindType whose key is missing or not an
		/// array gets its defaults, or an empty array if it has none; arrays already present are
		/// kept as they are.
		/// </summary>
		internal static void Validate<TEnum>(
			JVal binds, string bindingsTypeName, Dictionary<BindType, List<TEnum>> defaultBinds, EnumToIntDelegate<TEnum> toInt)
			where TEnum : struct, Enum
		{
			if (!binds.IsObject)
				throw new Exception(StringCache.Format("Failed to validate {0} bindings json", bindingsTypeName));

			foreach (var type in BindTypeExtensions.EnumValues)
			{
				var keyName = StringCache.ToStringCached(type, (int)type);
				if (!binds.ContainsKey(keyName) || !binds[keyName].IsArray)
				{
					var jarray = JVal.NewArray();
					if (defaultBinds.ContainsKey(type))
					{
						foreach (var value in defaultBinds[type])
						{
							jarray.Add(new JVal(StringCache.ToStringCached(value, toInt(value))));
						}
					}
					binds[keyName] = jarray;
				}
			}
		}

		/// <summary>
		/// Joins every glyph string, plus the optional alt and enter glyphs, in a reused builder
		/// and draws the result at the top left of the viewport deflated by 2.
		/// </summary>
		internal static void DebugDrawGlyphs<TEnum>(SpriteBatch batch, Dictionary<TEnum, string>.ValueCollection values, string alt = null, string enter = null)
			where TEnum : struct, Enum
		{
			debugStr ??= new StringBuilder();
			debugStr.Clear();
			foreach (var value in values)
				debugStr.Append(value);
			if (alt != null) debugStr.Append(alt);
			if (enter != null) debugStr.Append(enter);
			Core.MainFont.DrawInto(debugStr.ToString(), batch.GraphicsDevice.Viewport.Deflate(2), Color.White, HAlign.Left, VAlign.Top);
		}

		/// <summary>
		/// Pads with default values, which for the nullable slot lists are empty slots; a null list
		/// is replaced through the ref.
		/// </summary>
		internal static void EnsureCount<T>(ref List<T> list, int count)
		{
			if (list == null) list = new List<T>(count);
			while (list.Count < count)
				list.Add(default);
		}

		/// <summary>
		/// A value that is not an array is replaced by a new one, so callers must store the
		/// returned JVal back, as Rebind does.
		/// </summary>
		internal static JVal EnsureCount(JVal array, int count)
		{
			if (!array.IsArray) array = JVal.NewArray();
			while (array.Count < count)
				array.Add(JVal.Null);
			return array;
		}
	}
}
