// Stand-in for the Franca engine's Key and KeyState enums (written from their callers).

namespace Franca
{
    /// <summary>
    /// The keyboard keys the game names. The Keyboard* names and LeftAlt/LeftShift are other
    /// names for the same keys.
    /// </summary>
    public enum Key
    {
        Unknown,
        Any,
        A,
        C,
        D,
        I,
        J,
        K,
        L,
        M,
        Q,
        S,
        T,
        W,
        X,
        Y,
        Z,
        N0,
        N1,
        N2,
        N3,
        N4,
        N5,
        N6,
        N7,
        N8,
        N9,
        D0,
        D1,
        D2,
        D3,
        D4,
        D5,
        D6,
        D7,
        D8,
        D9,
        Up,
        Down,
        Left,
        Right,
        Enter,
        Escape,
        Backspace,
        Space,
        Comma,
        Period,
        Semicolon,
        Slash,
        Subtract,
        KpDivide,
        KpPeriod,
        KpSubtract,
        Lalt,
        Lshift,
        Lgui,
        Rgui,
        F3,
        F11,

        KeyboardA = A,
        KeyboardC = C,
        KeyboardD = D,
        KeyboardJ = J,
        KeyboardK = K,
        KeyboardL = L,
        KeyboardS = S,
        KeyboardW = W,
        KeyboardX = X,
        KeyboardZ = Z,
        LeftAlt = Lalt,
        LeftShift = Lshift,
    }

    /// <summary>
    /// A key is either up or down; Pressed is the same state as Down.
    /// </summary>
    public enum KeyState
    {
        Up,
        Down,
        Pressed = Down,
    }

    public static class KeyExtensions
    {
        /// <summary>
        /// The key's name: with friendly set, as printed on the key ("Enter", "Left Alt", "0");
        /// otherwise the enum name. Unknown gives unknownName, a value outside the enum
        /// undefinedName.
        /// </summary>
        public static string GetName(this Key key, bool friendly, bool lowerCase, string unknownName, string undefinedName)
        {
            string name;
            if (key == Key.Unknown)
                return unknownName;
            if (!System.Enum.IsDefined(key))
                return undefinedName;
            if (key >= Key.N0 && key <= Key.N9)
                name = friendly ? ((int)(key - Key.N0)).ToString() : "N" + (int)(key - Key.N0);
            else if (key >= Key.D0 && key <= Key.D9)
                name = friendly ? ((int)(key - Key.D0)).ToString() : "D" + (int)(key - Key.D0);
            else
            {
                switch (key)
                {
                    case Key.Lalt: name = friendly ? "Left Alt" : "Lalt"; break;
                    case Key.Lshift: name = friendly ? "Left Shift" : "Lshift"; break;
                    case Key.Lgui: name = friendly ? "Left Gui" : "Lgui"; break;
                    case Key.Rgui: name = friendly ? "Right Gui" : "Rgui"; break;
                    case Key.Comma: name = friendly ? "," : "Comma"; break;
                    case Key.Period: name = friendly ? "." : "Period"; break;
                    case Key.Semicolon: name = friendly ? ";" : "Semicolon"; break;
                    case Key.Slash: name = friendly ? "/" : "Slash"; break;
                    case Key.Subtract: name = friendly ? "-" : "Subtract"; break;
                    case Key.KpDivide: name = friendly ? "Keypad /" : "KpDivide"; break;
                    case Key.KpPeriod: name = friendly ? "Keypad ." : "KpPeriod"; break;
                    case Key.KpSubtract: name = friendly ? "Keypad -" : "KpSubtract"; break;
                    case Key.A: name = "A"; break;
                    case Key.C: name = "C"; break;
                    case Key.D: name = "D"; break;
                    case Key.J: name = "J"; break;
                    case Key.K: name = "K"; break;
                    case Key.L: name = "L"; break;
                    case Key.S: name = "S"; break;
                    case Key.W: name = "W"; break;
                    case Key.X: name = "X"; break;
                    case Key.Z: name = "Z"; break;
                    default: name = key.ToString(); break;
                }
            }
            return lowerCase ? name.ToLowerInvariant() : name;
        }
    }
}
