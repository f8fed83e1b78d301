/*
 * Holds the gamepad half of the input bindings: fixed defaults, a live map from bind type to
 * buttons built from a JSON device config, and display glyphs read from a JSON file. SetBinds
 * clears CurrentBindings and then, through SetBind, registers a handler callback for each listed
 * button with the InputHandler and records each slot. The overlap, primary and movement queries
 * only read that map. Capturing a new button takes one StartBinding call and then repeated
 * GetBindPressed calls. Bind and Unbind edit CurrentBindings through the shared Bindings helpers
 * and raise HaveBindsChanged. GlyphsFromJson must run before GetGpButtonChar or DebugDrawGlyphs,
 * because Glyphs stays null until it does.
 */
using System;
using System.Collections.Generic;
using System.IO;
using File = System.IO.File;
using System.Linq;
using Franca;

namespace RalsaFen
{
    public static class GpBindings
    {
        /// <summary>
        /// Starts false and is set only by the static constructor, from the platform's OS name.
        /// </summary>
        public static bool IsNativePlayStation = false;

        /// <summary>
        /// Fallback map handed to Bindings.CreateDefaultJson and Bindings.Validate. A bind type may
        /// list several buttons, and one button may serve several types: DPadUp sits under both Up
        /// and MenuUp, and ButtonEast under both Special and Cancel.
        /// </summary>
        public static readonly Dictionary<BindType, List<GamepadButtons>> DefaultBindings = new Dictionary<BindType, List<GamepadButtons>>() {
                                                                                                                                               { BindType.Up, new List<GamepadButtons>() { GamepadButtons.DPadUp } },
                                                                                                                                               { BindType.Left, new List<GamepadButtons>() { GamepadButtons.DPadLeft } },
                                                                                                                                               { BindType.Down, new List<GamepadButtons>() { GamepadButtons.DPadDown } },
                                                                                                                                               { BindType.Right, new List<GamepadButtons>() { GamepadButtons.DPadRight } },
                                                                                                                                               { BindType.Main, new List<GamepadButtons>() { GamepadButtons.ButtonSouth } },
                                                                                                                                               { BindType.Alt, new List<GamepadButtons>() { GamepadButtons.ButtonWest } },
                                                                                                                                               { BindType.Special, new List<GamepadButtons>() { GamepadButtons.RightBumper, GamepadButtons.ButtonEast, GamepadButtons.ButtonNorth, GamepadButtons.LeftBumper } },
                                                                                                                                               { BindType.OpenMenu, new List<GamepadButtons>() { GamepadButtons.Back } },
                                                                                                                                               { BindType.OpenInventory, new List<GamepadButtons>() { GamepadButtons.Start } },

                                                                                                                                               { BindType.MenuUp, new List<GamepadButtons>() { GamepadButtons.DPadUp } },
                                                                                                                                               { BindType.MenuLeft, new List<GamepadButtons>() { GamepadButtons.DPadLeft } },
                                                                                                                                               { BindType.MenuDown, new List<GamepadButtons>() { GamepadButtons.DPadDown } },
                                                                                                                                               { BindType.MenuRight, new List<GamepadButtons>() { GamepadButtons.DPadRight } },
                                                                                                                                               { BindType.Accept, new List<GamepadButtons>() { GamepadButtons.ButtonSouth } },
                                                                                                                                               { BindType.Cancel, new List<GamepadButtons>() { GamepadButtons.ButtonEast, GamepadButtons.Back } },
                                                                                                                                               { BindType.Menu3, new List<GamepadButtons>() { GamepadButtons.ButtonNorth } },
                                                                                                                                           };

        /// <summary>
        /// Every GamepadButtons value, sorted by its integer value; the shared Bindings helpers
        /// receive it together with ButtonToInt.
        /// </summary>
        public static readonly GamepadButtons[] ButtonValues = EnumHelper.GetValues<GamepadButtons>().OrderBy(v => (int)v).ToArray();

        /// <summary>
        /// Live bindings, filled by SetBinds and edited by Bind and Unbind. A null entry is a slot
        /// whose JSON value was null: it is kept in the list, but nothing is bound for it.
        /// </summary>
        public static readonly Dictionary<BindType, List<GamepadButtons?>> CurrentBindings = new Dictionary<BindType, List<GamepadButtons?>>();

        /// <summary>
        /// Null until GlyphsFromJson runs; maps a button to the glyph string from the entry
        /// described as "Button &lt;name&gt;".
        /// </summary>
        public static Dictionary<GamepadButtons, string> Glyphs;
        /// <summary>
        /// Alt, Enter and MovementGlyph come from the glyph entries described as "Key Alt", "Key
        /// Enter" and "DPad". Each keeps its earlier value (null at start) if a loaded file lacks
        /// that entry.
        /// </summary>
        public static string Alt;
        public static string Enter;
        public static string MovementGlyph;

        static GpBindings()
        {
            // Matching is case-insensitive because the name is lower-cased first: an OS name of
            // "PS5" becomes "ps5" and sets the flag, while a name containing none of the four
            // substrings leaves it false.
            var os = Platform.OS.ToLowerInvariant();
            if (os.Contains("sony") || os.Contains("playstation") || 
                os.Contains("ps4") || os.Contains("ps5"))
            {
                IsNativePlayStation = true;
            }
        }

        /// <summary>
        /// Passed as a delegate to the Bindings helpers so they can treat buttons as plain
        /// integers.
        /// </summary>
        static int ButtonToInt(GamepadButtons value)
        {
            return (int)value;
        }

        public static bool InputOverlapsWith(GameInput e, BindType bind)
        {
            // Only gamepad input that carries a button can match; input from any other device, or
            // a gamepad event without a button, returns false.
            if (e.Device != InputDevice.GamePad || !e.GamepadButton.HasValue) return false;
            return ButtonOverlapsWith(e.GamepadButton.Value, bind);
        }

        public static bool ButtonOverlapsWith(GamepadButtons button, BindType bind)
        {
            // A bind type with no entry, as before the first SetBinds, matches nothing; null slots
            // are skipped.
            if (CurrentBindings.TryGetValue(bind, out var binds))
            {
                foreach (var b in binds)
                {
                    if (b.HasValue && b.Value == button) return true;
                }
            }
            return false;
        }

        public static bool InputOverlapsWithCategory(GameInput e, BindCategory category)
        {
            if (e.Device != InputDevice.GamePad || !e.GamepadButton.HasValue) return false;
            return ButtonOverlapsWithCategory(e.GamepadButton.Value, category);
        }

        public static bool ButtonOverlapsWithCategory(GamepadButtons button, BindCategory category)
        {
            // Walks every bind type, keeps only those in the requested category, and returns true
            // on the first slot holding the button, so one matching bind is enough.
            foreach (var bind in BindTypeExtensions.EnumValues)
            {
                if (bind.GetCategory() != category) continue;
                if (CurrentBindings.TryGetValue(bind, out var binds))
                {
                    foreach (var b in binds)
                    {
                        if (b.HasValue && b.Value == button) return true;
                    }
                }
            }
            return false;
        }

        public static bool IsPrimary(BindType bind, GamepadButtons button)
        {
            // Compares against the first non-null slot only, so a button bound in a later slot of
            // the same type is not primary; a type with no button returns false.
            var primary = GetPrimary(bind);
            if (!primary.HasValue) return false;
            return button == primary.Value;
        }

        public static JVal CreateDefaultJson()
        {
            return Bindings.CreateDefaultJson(DefaultBindings, ButtonToInt);
        }

        public static void Validate(JVal padBinds)
        {
            Bindings.Validate(padBinds, "gamepad", DefaultBindings, ButtonToInt);
        }

        static void Rebind(JVal padBinds, BindType type, GamepadButtons? button, int index)
        {
            Bindings.Rebind(CurrentBindings, ButtonValues, ButtonToInt, padBinds, type, button, index);
        }

        /// <summary>
        /// Reads the JSON array stored under the bind type's name and binds each button in it to
        /// the callback. The info number and the type's category are packed into an InputInfo and
        /// passed to InputHandler.Bind as an int. With store false the callbacks are registered,
        /// but CurrentBindings is left alone.
        /// </summary>
        static void SetBind(InputHandler input, JVal padBinds, BindType type, InputType inputType, InputCallback callback, int info = 0, bool store = true)
        {
            var typeString = type.ToStringCached((int)type);
            var b = padBinds[typeString];
            var category = type.GetCategory();
            var inputInfo = new InputInfo(info, category);

            if (store)
            {
                // Creating or clearing the list keeps repeated calls from piling up stale slots.
                if (!CurrentBindings.ContainsKey(type)) CurrentBindings[type] = new List<GamepadButtons?>();
                else CurrentBindings[type].Clear();
            }

            var values = b.ArrayValues;
            foreach (var val in values)
            {
                GamepadButtons? button;
                // There are three value forms: null records an empty slot, a string is parsed as a
                // button name, and any other value is cast from its integer. For example,
                // ["DPadDown", null, "Bogus"] binds DPadDown and stores [DPadDown, null]; the
                // unknown name is dropped from both.
                if (val.IsNull) button = null;
                else if (val.IsString)
                {
                    button = val.AsString().ParseEnum<GamepadButtons>();
                    if (!button.HasValue) continue;
                }
                else button = (GamepadButtons)(int)val;

                // Null slots still reach CurrentBindings below but register no callback.
                if (button.HasValue) input.Bind(button.Value, inputType, callback, -1, (int)inputInfo);
                
                if (store) CurrentBindings[type].Add(button);
            }
        }

        public static void SetBinds(JVal deviceRoot, BindCallbacks input)
        {
            // Clear the current bindings
            CurrentBindings.Clear();

            // Get the gamepad binds from the device
            var pad = deviceRoot["GamepadBinds"];
            
            // Directional binds pass the info numbers Left 1, Up 2, Right 3 and Down 4 for both
            // the gameplay and menu sets; the rest pass 0. OpenInventory, Accept, Cancel and Menu3
            // use JustPressed, and all the others use Pressed.
            SetBind(input.Input, pad, BindType.Down, InputType.Pressed, e => input.Handler(e, BindType.Down), 4);
            SetBind(input.Input, pad, BindType.Up, InputType.Pressed, e => input.Handler(e, BindType.Up), 2);
            SetBind(input.Input, pad, BindType.Left, InputType.Pressed, e => input.Handler(e, BindType.Left), 1);
            SetBind(input.Input, pad, BindType.Right, InputType.Pressed, e => input.Handler(e, BindType.Right), 3);
            SetBind(input.Input, pad, BindType.Main, InputType.Pressed, e => input.Handler(e, BindType.Main));
            SetBind(input.Input, pad, BindType.Alt, InputType.Pressed, e => input.Handler(e, BindType.Alt));
            SetBind(input.Input, pad, BindType.Special, InputType.Pressed, e => input.Handler(e, BindType.Special));
            SetBind(input.Input, pad, BindType.OpenMenu, InputType.Pressed, e => input.Handler(e, BindType.OpenMenu));
            SetBind(input.Input, pad, BindType.OpenInventory, InputType.JustPressed, e => input.Handler(e, BindType.OpenInventory));
            SetBind(input.Input, pad, BindType.MenuDown, InputType.Pressed, e => input.Handler(e, BindType.MenuDown), 4);
            SetBind(input.Input, pad, BindType.MenuUp, InputType.Pressed, e => input.Handler(e, BindType.MenuUp), 2);
            SetBind(input.Input, pad, BindType.MenuLeft, InputType.Pressed, e => input.Handler(e, BindType.MenuLeft), 1);
            SetBind(input.Input, pad, BindType.MenuRight, InputType.Pressed, e => input.Handler(e, BindType.MenuRight), 3);
            SetBind(input.Input, pad, BindType.Accept, InputType.JustPressed, e => input.Handler(e, BindType.Accept));
            SetBind(input.Input, pad, BindType.Cancel, InputType.JustPressed, e => input.Handler(e, BindType.Cancel));
            SetBind(input.Input, pad, BindType.Menu3, InputType.JustPressed, e => input.Handler(e, BindType.Menu3));
        }

        public static string GetMovement()
        {
            // Needs each of the four direction binds to hold some D-pad button, not necessarily
            // the matching one: Up bound to DPadLeft still counts. Otherwise it returns null, and
            // it also yields null when no DPad glyph was loaded.
            if (IsDPad(BindType.Up) && IsDPad(BindType.Down) &&
                IsDPad(BindType.Left) && IsDPad(BindType.Right))
            {
                return MovementGlyph;
            }
            return null;
        }

        static bool IsDPad(BindType bind)
        {
            // Nulls are skipped; one D-pad entry among several slots is enough.
            foreach (var b in Bindings.GetBinds(CurrentBindings, bind))
            {
                if (b.HasValue)
                {
                    var btn = b.Value;
                    if (btn == GamepadButtons.DPadUp || btn == GamepadButtons.DPadDown 
                        || btn == GamepadButtons.DPadLeft || btn == GamepadButtons.DPadRight)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public static string GetGpButtonChar(GamepadButtons button)
        {
            // Loaded glyphs win, and Glyphs must be non-null, so GlyphsFromJson has to run first.
            // Without a glyph, Back gets "Back" and the four face buttons get a label that depends
            // on Core.ControllerType.
            if (Glyphs.TryGetValue(button, out var glyph))
            {
                return glyph;
            }
            else
            {
                switch (button)
                {
                    case GamepadButtons.Back: return "Back";
                    case GamepadButtons.ButtonSouth:
                        switch (Core.ControllerType)
                        {
                            case ControllerType.PlayStationGamepad: return "X";
                            case ControllerType.XboxGamepad:
                            case ControllerType.XInputGamepad: return "B";
                        }
                        break;
                    case GamepadButtons.ButtonWest:
                        switch (Core.ControllerType)
                        {
                            case ControllerType.PlayStationGamepad: return "Square";
                            case ControllerType.XboxGamepad:
                            case ControllerType.XInputGamepad: return "Y";
                        }
                        break;
                    case GamepadButtons.ButtonEast:
                        switch (Core.ControllerType)
                        {
                            case ControllerType.PlayStationGamepad: return "O";
                            case ControllerType.XboxGamepad:
                            case ControllerType.XInputGamepad: return "A";
                        }
                        break;
                    case GamepadButtons.ButtonNorth:
                        switch (Core.ControllerType)
                        {
                            case ControllerType.PlayStationGamepad: return "Triangle";
                            case ControllerType.XboxGamepad:
                            case ControllerType.XInputGamepad: return "X";
                        }
                        break;
                }
            }
            // Reached for any other button, or for a face button on a controller type not listed
            // above. For example, ButtonSouth with no glyph on an unlisted controller type returns
            // its enum name, "ButtonSouth".
            return button.ToStringCached((int)button);
        }

        public static GamepadButtons? GetPrimary(BindType bind)
        {
            // Returns the first non-null slot, or null when the type has no slots or all of them
            // are empty.
            foreach (var b in Bindings.GetBinds(CurrentBindings, bind))
            {
                if (b.HasValue) return b;
            }
            return null;
        }

        public static void GlyphsFromJson(string filename)
        {
            // Each call replaces Glyphs with a new dictionary, but Alt, Enter and MovementGlyph
            // are only overwritten when the file has matching entries. Entries lacking a string
            // "desc" are ignored, and a duplicated button keeps the last glyph.
            var json = JVal.Parse(File.ReadAllText(filename));
            Glyphs = new Dictionary<GamepadButtons, string>();
            foreach (var val in json["glyphs"].Values)
            {
                if (!val.ContainsKey("desc")) continue;
                if (!val["desc"].IsString) continue;
                string desc = (string)val["desc"];
                if (desc == "DPad") MovementGlyph = (string)val["chr"];
                else if (desc == "Key Alt") Alt = (string)val["chr"];
                else if (desc == "Key Enter") Enter = (string)val["chr"];
                else if (desc.StartsWith("Button "))
                {
                    // Strips the 7-character "Button " prefix and parses the remainder as an enum
                    // name, so "Button DPadUp" maps to DPadUp; names that do not parse are
                    // skipped.
                    if (Enum.TryParse(desc.Substring(7), out GamepadButtons button))
                        Glyphs[button] = (string)val["chr"];
                }
            }
        }

        public static void DebugDrawGlyphs(SpriteBatch batch)
        {
            // Needs Glyphs loaded; hands the loaded glyph strings plus the Alt and Enter glyphs to
            // the shared debug drawer.
            Bindings.DebugDrawGlyphs<GamepadButtons>(batch, Glyphs.Values, Alt, Enter);
        }

        /// <summary>
        /// Buttons seen going from released to pressed since the last StartBinding; StartBinding
        /// and GetBindPressed share this set.
        /// </summary>
        static HashSet<GamepadButton> bindCandidates = new HashSet<GamepadButton>();

        public static void StartBinding(InputHandler input)
        {
            // Forgets candidates from an earlier capture, then scans gamepad slots 0 to 3.
            bindCandidates.Clear();
            for (int i = 0; i < 4; i++)
            {
                foreach (var x in input.Gamepad(i).Buttons)
                {
                    // Reset the last state to current state
                    // This ensures that the key has to be released before becoming the candidate button
                    if (x.IsPressed)
                        x.LastState = x.State;
                }
            }
        }

        /// <summary>
        /// Gets a candidate button once it has been pressed and released
        /// </summary>
        public static GamepadButtons? GetBindPressed(InputHandler input)
        {
            // A candidate counts only once its last state was pressed and it is released now.
            // HashSet order is unspecified, so if two candidates are released together, either may
            // be returned.
            foreach (var btn in bindCandidates)
            {
                if (!btn.IsPressed && btn.WasPressed)
                    return btn.Type;
            }
            // New presses become candidates only after the check above, so a button can be
            // returned no earlier than the call after its press. Callers keep polling and get null
            // until then.
            for (int i = 0; i < 4; i++)
            {
                foreach (var btn in input.Gamepad(i).Buttons)
                {
                    if (btn.IsPressed && !btn.WasPressed)
                    {
                        bindCandidates.Add(btn);
                    }
                }
            }
            return null;
        }

        public static bool Bind(GamepadButtons button, BindType type, int index, out BindType failedBind)
        {
            // HaveBindsChanged is raised only when the shared helper reports success; failedBind
            // comes straight from that helper.
            bool did_bind = Bindings.Bind(CurrentBindings, ButtonValues, ButtonToInt, "GamepadBinds", button, type, index, out failedBind);
            if (did_bind) HaveBindsChanged = true;
            return did_bind;
        }

        public static bool Unbind(BindType type, int index)
        {
            // Follows the same flag rule as Bind: the flag is set only on a successful unbind.
            bool didUnbind = Bindings.Unbind(CurrentBindings, ButtonValues, ButtonToInt, "GamepadBinds", type, index);
            if (didUnbind) HaveBindsChanged = true;
            return didUnbind;
        }
        
        /// <summary>
        /// Set by Bind and Unbind, and never cleared in this class.
        /// </summary>
        public static bool HaveBindsChanged { get; set; } = false;
    }
}
