// Stand-in for the Franca engine's input events and bind types (written from their callers).

namespace Franca
{
    public delegate void InputCallback(InputEvent e);

    /// <summary>
    /// When a bind fires: Down on every frame its key or button is held, Pressed and JustPressed
    /// only on the frame it goes down.
    /// </summary>
    public enum InputType
    {
        Down,
        Pressed,
        JustPressed,
    }

    public enum InputDevice
    {
        Keyboard,
        Gamepad,
        GamePad = Gamepad,
    }

    public enum DeadzoneProcessingStyle
    {
        SquarePyramid,
    }

    /// <summary>
    /// The key a keyboard bind matched: the key pressed and its state.
    /// </summary>
    public readonly struct KeyBind
    {
        public KeyBind(KeyboardButton button)
        {
            this.Button = button;
        }

        public KeyboardButton Button { get; }

        public Key PhysicalKey => KeyboardButton.KeyFromKeyCode(this.Button.Code);
    }

    /// <summary>
    /// The button a gamepad bind matched and the pad it is on.
    /// </summary>
    public readonly struct GamepadBind
    {
        public GamepadButtons Button { get; }

        public Gamepad Gamepad { get; }
    }

    /// <summary>
    /// What a bind's callback receives: the device, the matched key or button, and the info
    /// value given when binding.
    /// </summary>
    public class InputEvent
    {
        public InputEvent(KeyBind keyBind, int info)
        {
            this.Device = InputDevice.Keyboard;
            this.KeyBind = keyBind;
            this.Info = info;
        }

        public InputDevice Device { get; }

        public KeyBind? KeyBind { get; }

        public GamepadBind? GamepadBind { get; }

        public Gamepad Gamepad => this.GamepadBind?.Gamepad;

        public KeyboardButton KeyboardButton => this.KeyBind?.Button;

        public int Info { get; }
    }
}
