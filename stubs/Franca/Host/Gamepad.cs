// Stand-in for the Franca engine's gamepads (written from their callers): none is connected.
using System.Collections.Generic;

namespace Franca
{
    public enum GamepadButtons
    {
        ButtonSouth,
        ButtonEast,
        ButtonWest,
        ButtonNorth,
        Back,
        Start,
        LeftBumper,
        RightBumper,
        DPadUp,
        DPadDown,
        DPadLeft,
        DPadRight,
        RightShoulder = RightBumper,
    }

    public enum GamepadAxis
    {
        LeftX,
        LeftY,
        RightX,
        RightY,
    }

    public class GamepadButton
    {
        /// <summary>
        /// How far a button or axis must go to count as pressed.
        /// </summary>
        public const double DefaultPressThreshold = 0.5;

        public GamepadButton(GamepadButtons type)
        {
            this.Type = type;
        }

        public GamepadButtons Type { get; }

        public double State { get; set; }

        public double LastState { get; set; }

        public bool IsPressed => this.State >= DefaultPressThreshold;

        public bool WasPressed => this.LastState >= DefaultPressThreshold;
    }

    public readonly struct GamepadAxisValue
    {
        public GamepadAxis Type { get; }

        public double Value { get; }
    }

    /// <summary>
    /// A gamepad slot. Nothing is ever connected, so it has no buttons or axes to report.
    /// </summary>
    public class Gamepad
    {
        private readonly Dictionary<GamepadButtons, GamepadButton> buttons = new Dictionary<GamepadButtons, GamepadButton>();

        public bool Connected => false;

        public string Guid => "";

        public string Vendor => "";

        public IEnumerable<GamepadButton> Buttons => new GamepadButton[0];

        public IEnumerable<GamepadAxisValue> Axes => new GamepadAxisValue[0];

        public GamepadButton this[GamepadButtons button]
        {
            get
            {
                if (!this.buttons.TryGetValue(button, out var b))
                    this.buttons[button] = b = new GamepadButton(button);
                return b;
            }
        }

        public double this[GamepadAxis axis] => 0;
    }
}
