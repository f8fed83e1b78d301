/*
 * Keeps the keyboard side of the game's controls: fixed preset tables that map each BindType to
 * keys, a live CurrentBindings table, and glyph strings used to draw keys on screen. SetBinds
 * reads the "KeyBinds" JSON object, registers a callback for every key with the InputHandler and
 * records the same keys, including empty slots, in CurrentBindings. Overlap checks, GetPrimary,
 * IsPrimary and GetMovement then answer from that table. Rebinding goes through StartBinding,
 * repeated GetBindPressed polling, then Bind or Unbind, which hand the work to the shared Bindings
 * helpers and set HaveBindsChanged on success. GlyphsFromJson must run before GetKeyChar or
 * DebugDrawGlyphs, because both read Glyphs without a null check.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using File = System.IO.File;
using System.Linq;
using Franca;

namespace RalsaFen;

public static class KbBindings
{
    /// <summary>
    /// Reference layout passed to CreateDefaultJson and Validate. Some keys serve two binds, such
    /// as X for Main and Accept, so one press can match binds in different categories.
    /// </summary>
    public static readonly Dictionary<BindType, List<Key>> DefaultBindings = new Dictionary<BindType, List<Key>>
    {
        { BindType.Up, new List<Key> { Key.Up } },
        { BindType.Left, new List<Key> { Key.Left } },
        { BindType.Down, new List<Key> { Key.Down } },
        { BindType.Right, new List<Key> { Key.Right } },
        { BindType.Main, new List<Key> { Key.X } },
        { BindType.Alt, new List<Key> { Key.Z } },
        { BindType.Special, new List<Key> { Key.C } },
        { BindType.OpenMenu, new List<Key> { Key.Escape, Key.Backspace } },
        { BindType.OpenInventory, new List<Key> { Key.I } },
        { BindType.MenuUp, new List<Key> { Key.Up, Key.W } },
        { BindType.MenuLeft, new List<Key> { Key.Left, Key.A } },
        { BindType.MenuDown, new List<Key> { Key.Down, Key.S } },
        { BindType.MenuRight, new List<Key> { Key.Right, Key.D } },
        { BindType.Accept, new List<Key> { Key.X, Key.Enter } },
        { BindType.Cancel, new List<Key> { Key.Z, Key.Escape, Key.Backspace } },
        { BindType.Menu3, new List<Key> { Key.C } },
    };

    /// <summary>
    /// Actions sit on S, A and D, and menu movement uses the arrows alone, so those letters only
    /// trigger Main, Alt, Special and the matching menu actions.
    /// </summary>
    public static readonly Dictionary<BindType, List<Key>> PresetASDBindings = new Dictionary<BindType, List<Key>>
    {
        { BindType.Up, new List<Key> { Key.Up } },
        { BindType.Left, new List<Key> { Key.Left } },
        { BindType.Down, new List<Key> { Key.Down } },
        { BindType.Right, new List<Key> { Key.Right } },
        { BindType.Main, new List<Key> { Key.S } },
        { BindType.Alt, new List<Key> { Key.A } },
        { BindType.Special, new List<Key> { Key.D } },
        { BindType.OpenMenu, new List<Key> { Key.Escape, Key.Backspace } },
        { BindType.OpenInventory, new List<Key> { Key.I } },
        { BindType.MenuUp, new List<Key> { Key.Up } },
        { BindType.MenuLeft, new List<Key> { Key.Left } },
        { BindType.MenuDown, new List<Key> { Key.Down } },
        { BindType.MenuRight, new List<Key> { Key.Right } },
        { BindType.Accept, new List<Key> { Key.S, Key.Enter } },
        { BindType.Cancel, new List<Key> { Key.A, Key.Escape, Key.Backspace } },
        { BindType.Menu3, new List<Key> { Key.D } },
    };

    public static readonly Dictionary<BindType, List<Key>> PresetJKLBindings = new Dictionary<BindType, List<Key>>
    {
        { BindType.Up, new List<Key> { Key.Up } },
        { BindType.Left, new List<Key> { Key.Left } },
        { BindType.Down, new List<Key> { Key.Down } },
        { BindType.Right, new List<Key> { Key.Right } },
        { BindType.Main, new List<Key> { Key.K } },
        { BindType.Alt, new List<Key> { Key.J } },
        { BindType.Special, new List<Key> { Key.L } },
        { BindType.OpenMenu, new List<Key> { Key.Escape, Key.Backspace } },
        { BindType.OpenInventory, new List<Key> { Key.T } },
        { BindType.MenuUp, new List<Key> { Key.Up, Key.W } },
        { BindType.MenuLeft, new List<Key> { Key.Left, Key.A } },
        { BindType.MenuDown, new List<Key> { Key.Down, Key.S } },
        { BindType.MenuRight, new List<Key> { Key.Right, Key.D } },
        { BindType.Accept, new List<Key> { Key.K, Key.Enter } },
        { BindType.Cancel, new List<Key> { Key.J, Key.Escape, Key.Backspace } },
        { BindType.Menu3, new List<Key> { Key.L } },
    };

    /// <summary>
    /// Actions are placed on Space, left Shift and left Alt instead of letter keys.
    /// </summary>
    public static readonly Dictionary<BindType, List<Key>> PresetModsBindings = new Dictionary<BindType, List<Key>>
    {
        { BindType.Up, new List<Key> { Key.Up } },
        { BindType.Left, new List<Key> { Key.Left } },
        { BindType.Down, new List<Key> { Key.Down } },
        { BindType.Right, new List<Key> { Key.Right } },
        { BindType.Main, new List<Key> { Key.Space } },
        { BindType.Alt, new List<Key> { Key.Lshift } },
        { BindType.Special, new List<Key> { Key.Lalt } },
        { BindType.OpenMenu, new List<Key> { Key.Escape, Key.Backspace } },
        { BindType.OpenInventory, new List<Key> { Key.I } },
        { BindType.MenuUp, new List<Key> { Key.Up, Key.W } },
        { BindType.MenuLeft, new List<Key> { Key.Left, Key.A } },
        { BindType.MenuDown, new List<Key> { Key.Down, Key.S } },
        { BindType.MenuRight, new List<Key> { Key.Right, Key.D } },
        { BindType.Accept, new List<Key> { Key.Space, Key.Enter } },
        { BindType.Cancel, new List<Key> { Key.Lshift, Key.Escape, Key.Backspace } },
        { BindType.Menu3, new List<Key> { Key.Lalt } },
    };

    /// <summary>
    /// Movement and menu movement use W, A, S and D with no arrow keys, so GetMovement returns null
    /// while this preset is active.
    /// </summary>
    public static readonly Dictionary<BindType, List<Key>> PresetWASDBindings = new Dictionary<BindType, List<Key>>
    {
        { BindType.Up, new List<Key> { Key.W } },
        { BindType.Left, new List<Key> { Key.A } },
        { BindType.Down, new List<Key> { Key.S } },
        { BindType.Right, new List<Key> { Key.D } },
        { BindType.Main, new List<Key> { Key.K } },
        { BindType.Alt, new List<Key> { Key.J } },
        { BindType.Special, new List<Key> { Key.L } },
        { BindType.OpenMenu, new List<Key> { Key.Escape, Key.Backspace } },
        { BindType.OpenInventory, new List<Key> { Key.T } },
        { BindType.MenuUp, new List<Key> { Key.W } },
        { BindType.MenuLeft, new List<Key> { Key.A } },
        { BindType.MenuDown, new List<Key> { Key.S } },
        { BindType.MenuRight, new List<Key> { Key.D } },
        { BindType.Accept, new List<Key> { Key.K, Key.Enter } },
        { BindType.Cancel, new List<Key> { Key.J, Key.Escape, Key.Backspace } },
        { BindType.Menu3, new List<Key> { Key.L } },
    };

    /* Used to provide a consistent order when the user rebinds keys and it writes them to the file. */
    public static readonly Key[] KeyValues = EnumHelper.GetValues<Key>().OrderBy((Key v) => (int)v).ToArray();

    /* The key overrides currently in use, which does not have to match the ones from the settings json file. */
    public static readonly Dictionary<BindType, List<Key?>> CurrentBindings = new Dictionary<BindType, List<Key?>>();

    /// <summary>
    /// Maps a key to its display string. It stays null until GlyphsFromJson runs, and each call
    /// replaces the whole dictionary.
    /// </summary>
    public static Dictionary<Key, string> Glyphs;
    /// <summary>
    /// Single glyph for all four arrow keys, taken from the "Arrow keys" entry of the glyph file.
    /// </summary>
    public static string MovementGlyph;

    /// <summary>
    /// Set to true by Bind and Unbind when they succeed. Nothing in this class sets it back to
    /// false.
    /// </summary>
    public static bool HaveBindsChanged { get; set; }

    /// <summary>
    /// Returns the combined arrow glyph only when every direction has at least one arrow key bound.
    /// Otherwise it returns null, and keys are shown one by one. With the WASD preset, Up holds
    /// only W, so the result is null.
    /// </summary>
    public static string GetMovement()
    {
        if (IsArrowKey(BindType.Up) &&
            IsArrowKey(BindType.Down) &&
            IsArrowKey(BindType.Left) &&
            IsArrowKey(BindType.Right))
        {
            return MovementGlyph;
        }

        return null;
    }

    /// <summary>
    /// Any arrow counts, not just the matching one, so Up bound to Key.Left still passes. Null
    /// slots never match the pattern.
    /// </summary>
    private static bool IsArrowKey(BindType bind)
    {
        foreach (Key? key in Bindings.GetBinds(CurrentBindings, bind))
        {
            if (key is Key.Down or Key.Up or Key.Left or Key.Right)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Chooses the key whose glyph matches what the chosen layout prints at this position, then
    /// looks that glyph up. With QWERTY the key is left unchanged.
    /// </summary>
    public static string GetKeyChar(Key key, InputHandler input)
    {
        if (Core.KeyboardLayout == KeyboardType.Auto)
        {
            // In Auto mode, the physical code reported by the input handler is turned back into a
            // Key, so the system layout decides the label.
            key = KeyboardButton.KeyFromKeyCode(input.GetKey(key).Code, false);
        }
        else
        {
            if (Core.KeyboardLayout == KeyboardType.Qwertz)
            {
                // Z and Y are swapped on QWERTZ keyboard layouts
                switch (key)
                {
                    case Key.Z:
                        key = Key.Y;
                        break;
                    case Key.Y:
                        key = Key.Z;
                        break;
                }
            }
            else if (Core.KeyboardLayout == KeyboardType.Azerty)
            {
                // A, Z, Q, W and M are swapped on AZERTY keyboard layouts
                switch (key)
                {
                    // The AZERTY map is not a set of pairs. A and Q swap, W and Z swap, but
                    // Semicolon, M and Comma rotate: Semicolon becomes M, M becomes Comma, Comma
                    // becomes Semicolon. So Key.M shows the Comma glyph.
                    case Key.Q:
                        key = Key.A;
                        break;
                    case Key.W:
                        key = Key.Z;
                        break;
                    case Key.A:
                        key = Key.Q;
                        break;
                    case Key.Semicolon:
                        key = Key.M;
                        break;
                    case Key.Z:
                        key = Key.W;
                        break;
                    case Key.M:
                        key = Key.Comma;
                        break;
                    case Key.Comma:
                        key = Key.Semicolon;
                        break;
                }
            }
        }

        return GetKeyChar(key);
    }

    /// <summary>
    /// Uses the loaded glyph if there is one. Otherwise it falls back to the name key.GetName
    /// builds, so keys missing from the glyph file still get a label.
    /// </summary>
    public static string GetKeyChar(Key key)
    {
        if (!Glyphs.TryGetValue(key, out string str))
        {
            return key.GetName(true, false, "?", "?");
        }

        return str;
    }

    /* gets the primary key bind */
    public static Key? GetPrimary(BindType bind)
    {
        // Null entries are unbound slots and are skipped, so the primary is the first real key.
        // For example, [null, Enter] gives Enter. The result is null when the bind has no keys.
        foreach (Key? key in Bindings.GetBinds(CurrentBindings, bind))
        {
            if (key is null)
                continue;

            return key;
        }

        return null;
    }

    /// <summary>
    /// Loads glyphs from a JSON file that has a "glyphs" collection of objects with "desc" and
    /// "chr". MovementGlyph is only overwritten when an "Arrow keys" entry exists, so a file
    /// without one keeps the earlier value.
    /// </summary>
    public static void GlyphsFromJson(string filename)
    {
        JVal json = JVal.Parse(File.ReadAllText(filename));
        Glyphs = new Dictionary<Key, string>();

        // process pairs of keys to glyphs
        using var gly = json["glyphs"].Values.GetEnumerator();
        while (gly.MoveNext())
        {
            JVal glyph = gly.Current;
            // Entries with no "desc", or a non-string "desc", are skipped quietly.
            if (!glyph.ContainsKey("desc")) continue;
            if (!glyph["desc"].IsString) continue;

            var desc = (string)glyph["desc"];

            // The "Arrow keys" match ignores case, while the "Key " prefix below is
            // case-sensitive.
            if (StringHelper.CaseInsensitiveComparer.Equals("Arrow keys", desc))
            {
                MovementGlyph = (string)glyph["chr"];
            }
            else if (desc.StartsWith("Key ") && Enum.TryParse(desc.Substring(4), out Key keyName))
            {
                Glyphs[keyName] = (string)glyph["chr"];
                // Copies the glyph to keys that share a label. Digits copy from N to D, the
                // main-row minus, period and slash copy to their keypad keys, and left GUI copies
                // to right GUI. The copy only runs in this direction, and a later explicit entry
                // for the target key overwrites it.
                switch (keyName)
                {
                    // Numbers
                    case Key.N1:
                        Glyphs[Key.D1] = Glyphs[keyName];
                        break;
                    case Key.N2:
                        Glyphs[Key.D2] = Glyphs[keyName];
                        break;
                    case Key.N3:
                        Glyphs[Key.D3] = Glyphs[keyName];
                        break;
                    case Key.N4:
                        Glyphs[Key.D4] = Glyphs[keyName];
                        break;
                    case Key.N5:
                        Glyphs[Key.D5] = Glyphs[keyName];
                        break;
                    case Key.N6:
                        Glyphs[Key.D6] = Glyphs[keyName];
                        break;
                    case Key.N7:
                        Glyphs[Key.D7] = Glyphs[keyName];
                        break;
                    case Key.N8:
                        Glyphs[Key.D8] = Glyphs[keyName];
                        break;
                    case Key.N9:
                        Glyphs[Key.D9] = Glyphs[keyName];
                        break;
                    case Key.N0:
                        Glyphs[Key.D0] = Glyphs[keyName];
                        break;

                    // Items that use the same mapping
                    case Key.Subtract:
                        Glyphs[Key.KpSubtract] = Glyphs[keyName];
                        break;
                    case Key.Period:
                        Glyphs[Key.KpPeriod] = Glyphs[keyName];
                        break;
                    case Key.Slash:
                        Glyphs[Key.KpDivide] = Glyphs[keyName];
                        break;
                    case Key.Lgui:
                        Glyphs[Key.Rgui] = Glyphs[keyName];
                        break;
                }
            }
        }
    }

    public static void DebugDrawGlyphs(SpriteBatch batch)
    {
        // Passes every loaded glyph string to the shared debug drawer.
        Bindings.DebugDrawGlyphs(batch, Glyphs.Values, null, null);
    }

    /// <summary>
    /// Converter the shared Bindings helpers use to get a key's integer form. Numeric JSON values
    /// in SetBind use the same form.
    /// </summary>
    private static int KeyToInt(Key value) => (int)value;

    /// <summary>
    /// Events from other devices never match. Keyboard events are expected to carry a
    /// KeyboardButton, which is turned into a Key before the check.
    /// </summary>
    public static bool InputOverlapsWith(GameInput e, BindType bind)
    {
        if (e.Device != InputDevice.Keyboard)
            return false;

        return KeyOverlapsWith(KeyboardButton.KeyFromKeyCode(e.KeyboardButton!.Code), bind);
    }

    /// <summary>
    /// Returns false for a bind that has no entry in CurrentBindings. Null slots are skipped.
    /// </summary>
    public static bool KeyOverlapsWith(Key key, BindType bind)
    {
        if (CurrentBindings.TryGetValue(bind, out var binds))
        {
            foreach (Key? bindKey in binds)
            {
                if (bindKey.HasValue && bindKey.Value == key)
                    return true;
            }
        }

        return false;
    }

    public static bool InputOverlapsWithCategory(GameInput e, BindCategory category)
    {
        if (e.Device != InputDevice.Keyboard)
            return false;

        return KeyOverlapsWithCategory(KeyboardButton.KeyFromKeyCode(e.KeyboardButton!.Code), category);
    }

    /// <summary>
    /// Checks every bind in the category, so a key matches if any of those binds holds it. With the
    /// default table, X matches the category of Main and that of Accept.
    /// </summary>
    public static bool KeyOverlapsWithCategory(Key key, BindCategory category)
    {
        foreach (BindType bind in BindTypeExtensions.EnumValues)
        {
            if (bind.GetCategory() != category)
                continue;

            if (CurrentBindings.TryGetValue(bind, out var binds))
            {
                foreach (Key? bindKey in binds)
                {
                    if (bindKey.HasValue && bindKey.Value == key)
                        return true;
                }
            }
        }

        return false;
    }

    public static JVal CreateDefaultJson() => Bindings.CreateDefaultJson(DefaultBindings, KeyToInt);

    /// <summary>
    /// Checks the stored JSON against DefaultBindings, with "keyboard" as the device label.
    /// </summary>
    public static void Validate(JVal keyBinds) => Bindings.Validate(keyBinds, "keyboard", DefaultBindings, KeyToInt);

    private static void Rebind(JVal keyBinds, BindType type, Key? key, int index)
    {
        Bindings.Rebind(CurrentBindings, KeyValues, KeyToInt, keyBinds, type, key, index);
    }

    /// <summary>
    /// Buttons seen going from Up to Down while polling during a rebind. They are kept between
    /// calls so a later release can be detected. StartBinding clears the set.
    /// </summary>
    private static HashSet<KeyboardButton> bindCandidates = new HashSet<KeyboardButton>();

    /// <summary>
    /// Reads one bind's JSON array. Each element may be null, a key name (case ignored) or a number
    /// cast to Key. Every resolved key is registered with the input handler. The info value and the
    /// bind's category are packed into an InputInfo and passed as an int. When store is true, the
    /// slots are also recorded in CurrentBindings.
    /// </summary>
    [SuppressMessage("Style", "IDE0060:Remove unused parameter")]
    private static void SetBind(InputHandler input, JVal keyBinds, BindType type, InputType inputType, InputCallback callback,
        int info = 0, bool store = true)
    {
        // The JSON property for a bind is the name ToStringCached returns for the type.
        string path = type.ToStringCached((int)type);
        JVal binds = keyBinds[path];
        BindCategory category = type.GetCategory();
        InputInfo inputInfo = new InputInfo(info, category);
        if (store)
        {
            // The list is cleared rather than appended to, so a repeated call for the same type
            // does not duplicate slots.
            if (!CurrentBindings.ContainsKey(type))
                CurrentBindings[type] = new List<Key?>();
            else
                CurrentBindings[type].Clear();
        }
        foreach (JVal bind in binds.ArrayValues)
        {
            Key? key = null;
            if (bind.IsNull)
            {
                key = null;
            }
            else if (bind.IsString)
            {
                // A string that is not a Key name leaves the slot null instead of failing.
                if (Enum.TryParse((string)bind, true, out Key parsedKey))
                    key = parsedKey;
            }
            else
            {
                key = (Key)(int)bind;
            }
            // Null slots are not registered with input but are still stored, so the positions in
            // CurrentBindings match the JSON array indices that Bind and Unbind use.
            if (key.HasValue)
                input.Bind(key.Value, inputType, callback, (int)inputInfo!);
            if (store)
                CurrentBindings[type].Add(key);
        }
    }

    public static void SetBinds(JVal deviceRoot, BindCallbacks input)
    {
        // Starts from an empty table, so binds from an earlier call do not survive.
        CurrentBindings.Clear();

        JVal keyBinds = deviceRoot["KeyBinds"];

        // Directions pass info values Left 1, Up 2, Right 3, Down 4, and the same numbers are used
        // for the menu directions. Every other bind passes 0.
        SetBind(input.Input, keyBinds, BindType.Down, InputType.Down, e => input.Handler(e, BindType.Down), 4);
        SetBind(input.Input, keyBinds, BindType.Up, InputType.Down, e => input.Handler(e, BindType.Up), 2);
        SetBind(input.Input, keyBinds, BindType.Left, InputType.Down, e => input.Handler(e, BindType.Left), 1);
        SetBind(input.Input, keyBinds, BindType.Right, InputType.Down, e => input.Handler(e, BindType.Right), 3);

        SetBind(input.Input, keyBinds, BindType.Main, InputType.Down, e => input.Handler(e, BindType.Main), 0);
        SetBind(input.Input, keyBinds, BindType.Alt, InputType.Down, e => input.Handler(e, BindType.Alt), 0);
        SetBind(input.Input, keyBinds, BindType.Special, InputType.Down, e => input.Handler(e, BindType.Special), 0);
        SetBind(input.Input, keyBinds, BindType.OpenMenu, InputType.Down, e => input.Handler(e, BindType.OpenMenu), 0);
        // OpenInventory, Accept, Cancel and Menu3 are registered as InputType.Pressed. Movement,
        // the action keys and OpenMenu use InputType.Down.
        SetBind(input.Input, keyBinds, BindType.OpenInventory, InputType.Pressed, e => input.Handler(e, BindType.OpenInventory), 0);

        SetBind(input.Input, keyBinds, BindType.MenuDown, InputType.Down, e => input.Handler(e, BindType.MenuDown), 4);
        SetBind(input.Input, keyBinds, BindType.MenuUp, InputType.Down, e => input.Handler(e, BindType.MenuUp), 2);
        SetBind(input.Input, keyBinds, BindType.MenuLeft, InputType.Down, e => input.Handler(e, BindType.MenuLeft), 1);
        SetBind(input.Input, keyBinds, BindType.MenuRight, InputType.Down, e => input.Handler(e, BindType.MenuRight), 3);

        SetBind(input.Input, keyBinds, BindType.Accept, InputType.Pressed, e => input.Handler(e, BindType.Accept), 0);
        SetBind(input.Input, keyBinds, BindType.Cancel, InputType.Pressed, e => input.Handler(e, BindType.Cancel), 0);
        SetBind(input.Input, keyBinds, BindType.Menu3, InputType.Pressed, e => input.Handler(e, BindType.Menu3), 0);
    }

    /// <summary>
    /// Call this once before polling GetBindPressed.
    /// </summary>
    public static void StartBinding(InputHandler input)
    {
        bindCandidates.Clear();
        foreach (KeyboardButton keyboardButton in input.KeyStates!.Values)
        {
            if (keyboardButton.State == KeyState.Down)
            {
                /* Keys that are held down immediately become recognized as released after being pressed down.
                 * This is problematic because there is no way to exclude those keys from actually being
                 * bound to something, which then instantly triggers the desired functionality because
                 * it sees the key already has had an input event of having been pressed. */
                keyboardButton.LastState = KeyState.Down;
            }
        }
    }

    /* null value matches the case NO key has been pressed. */
    public static Key? GetBindPressed(InputHandler input)
    {
        /* First try to get the least recent input event that has not been replaced yet */
        foreach (KeyboardButton keyboardButton in bindCandidates)
        {
            Key key = KeyboardButton.KeyFromKeyCode(keyboardButton.Code);
            // Codes that map to Key.Unknown are never offered as a binding.
            if ((int)key != (int)Key.Unknown &&
                 keyboardButton.State == KeyState.Up &&
                 keyboardButton.LastState == KeyState.Down)
            {
                return key;
            }
        }

        /* Get any key that has gone from Up -> Down states. This is written to support when a key
         * is currently being removed so there is no input event available. But the key can be
         * very easily replaced by this method. */
        foreach (KeyboardButton keyboardButton in input.KeyStates!.Values)
        {
            if (keyboardButton.State == KeyState.Down && keyboardButton.LastState == KeyState.Up)
            {
                bindCandidates.Add(keyboardButton);
            }
        }

        return null;
    }

    /* Should not be called while iterating through 'CurrentBindings', will invalidate the iterator */
    public static bool Bind(Key key, BindType type, int index, out BindType failedBind)
    {
        // On failure, failedBind reports the bind the helper gives back. HaveBindsChanged is left
        // untouched.
        bool success = Bindings.Bind(CurrentBindings, KeyValues, KeyToInt, "KeyBinds", key, type, index, out failedBind);
        if (success) HaveBindsChanged = true;
        return success;
    }

    public static bool Unbind(BindType type, int index)
    {
        // Removes the slot at index through the shared helper and flags the change only when it
        // succeeds.
        bool success = Bindings.Unbind(CurrentBindings, KeyValues, KeyToInt, "KeyBinds", type, index);
        if (success) HaveBindsChanged = true;
        return success;
    }

    /// <summary>
    /// Returns true only when the button's code maps to the bind's first non-null key. It returns
    /// false for a null button or a bind with no keys.
    /// </summary>
    public static bool IsPrimary(BindType bind, KeyboardButton kbKey)
    {
        if (kbKey is null)
            return false;

        Key? primary = GetPrimary(bind);
        if (primary is null)
            return false;

        return KeyboardButton.KeyFromKeyCode(kbKey.Code) == primary;
    }

    /// <summary>
    /// Turns the current layout into the given preset. First it unbinds every slot of every current
    /// bind, then it binds each preset key at its list position.
    /// </summary>
    public static void SelectPreset(Dictionary<BindType, List<Key>> preset)
    {
        // Clear all binds
        foreach (var bind in CurrentBindings)
        {
            // Iterate loop backwards to avoid any indexing error
            for (int i = bind.Value.Count - 1; i >= 0; i--)
            {
                Bindings.Unbind(CurrentBindings, KeyValues, KeyToInt, "KeyBinds", bind.Key, i, true);
            }
        }

        foreach (var bind in preset)
        {
            for (int i = 0; i < bind.Value.Count; i++)
            {
                // Failed binds are ignored. Every successful Bind sets HaveBindsChanged.
                Bind(bind.Value[i], bind.Key, i, out _);
            }
        }
    }
}
