// Stand-in for the Franca engine's KeyboardButton and KeyPress (written from their callers).
using System;

namespace Franca
{
    /// <summary>
    /// One key's state this frame and the last. Code is the key code the key produces; the
    /// stand-in keyboard has one layout, so it is the Key's own number.
    /// </summary>
    public class KeyboardButton
    {
        public KeyboardButton(Key key)
        {
            this.Code = (int)key;
        }

        public int Code { get; }

        public KeyState State { get; set; }

        public KeyState LastState { get; set; }

        /// <summary>
        /// The key that produces the given code; Unknown for a code no key produces. The layout
        /// is fixed, so the physical and the layout key are the same.
        /// </summary>
        public static Key KeyFromKeyCode(int code, bool physical = true)
        {
            Key key = (Key)code;
            if (key == Key.Any || !Enum.IsDefined(key))
                return Key.Unknown;
            return key;
        }
    }

    /// <summary>
    /// A key that went down, queued in the input handler's text buffer.
    /// </summary>
    public readonly struct KeyPress
    {
    }
}
