// Stand-in for the Franca engine's InputHandler (written from its callers).
using System;
using System.Collections.Generic;

namespace Franca
{
    /// <summary>
    /// A key or gamepad button bound to a callback.
    /// </summary>
    public class InputBind
    {
        public InputBind(Key? key, InputType type, InputCallback callback, int info)
        {
            this.Key = key;
            this.Type = type;
            this.Callback = callback;
            this.Info = info;
        }

        public Key? Key { get; }

        public InputType Type { get; }

        public InputCallback Callback { get; }

        public int Info { get; }
    }

    /// <summary>
    /// Keeps each key's state from the keys the window reports held, and fires the binds on
    /// ProcessInput.
    /// </summary>
    public class InputHandler
    {
        private readonly HashSet<Key> held = new HashSet<Key>();
        private readonly KeyboardButton anyKey = new KeyboardButton(Key.Any);
        private readonly Gamepad[] gamepads = { new Gamepad(), new Gamepad(), new Gamepad(), new Gamepad() };

        public InputHandler()
        {
            foreach (Key key in Enum.GetValues<Key>())
            {
                if (key != Key.Unknown && key != Key.Any && !this.KeyStates.ContainsKey(key))
                    this.KeyStates[key] = new KeyboardButton(key);
            }
        }

        public List<InputBind> Binds { get; } = new List<InputBind>();

        public Dictionary<Key, KeyboardButton> KeyStates { get; } = new Dictionary<Key, KeyboardButton>();

        /// <summary>
        /// Keys that went down, in order, for modes that take typed keys.
        /// </summary>
        public Queue<KeyPress> TextBuffer { get; } = new Queue<KeyPress>();

        public bool DisableModifierKeys { get; set; }

        public void SetDeadzoneProcessing(DeadzoneProcessingStyle style)
        {
        }

        public void Bind(Key key, InputType type, InputCallback callback, int info = 0)
        {
            this.Binds.Add(new InputBind(key, type, callback, info));
        }

        public void Bind(GamepadButtons button, InputType type, InputCallback callback, int gamepadIndex = -1, int info = 0)
        {
            this.Binds.Add(new InputBind(null, type, callback, info));
        }

        /// <summary>
        /// The key's state; Key.Any is down while any key is.
        /// </summary>
        public KeyboardButton GetKey(Key key)
        {
            if (key == Key.Any)
                return this.anyKey;
            if (!this.KeyStates.TryGetValue(key, out var button))
                this.KeyStates[key] = button = new KeyboardButton(key);
            return button;
        }

        public Gamepad Gamepad(int index)
        {
            return this.gamepads[index];
        }

        /// <summary>
        /// Sets which keys the window holds down; read on the next ProcessInput.
        /// </summary>
        internal void SetHeldKeys(IEnumerable<Key> keys)
        {
            this.held.Clear();
            foreach (var key in keys)
                this.held.Add(key);
        }

        /// <summary>
        /// Moves every key to its new state, queues the keys that went down, then fires the
        /// binds in the order they were made. No gamepad is connected, so gamepad binds never
        /// fire.
        /// </summary>
        public void ProcessInput(TimeSpan time)
        {
            foreach (var pair in this.KeyStates)
            {
                var button = pair.Value;
                button.LastState = button.State;
                button.State = this.held.Contains(pair.Key) ? KeyState.Down : KeyState.Up;
                if (button.State == KeyState.Down && button.LastState == KeyState.Up)
                    this.TextBuffer.Enqueue(new KeyPress());
            }
            this.anyKey.LastState = this.anyKey.State;
            this.anyKey.State = this.held.Count > 0 ? KeyState.Down : KeyState.Up;

            foreach (var bind in this.Binds.ToArray())
            {
                if (!bind.Key.HasValue)
                    continue;
                var button = this.GetKey(bind.Key.Value);
                bool fire = bind.Type == InputType.Down
                    ? button.State == KeyState.Down
                    : button.State == KeyState.Down && button.LastState == KeyState.Up;
                if (fire)
                    bind.Callback(new InputEvent(new KeyBind(button), bind.Info));
            }
        }
    }
}
