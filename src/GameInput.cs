/*
 * Defines the value types that carry one input action. GameInput names the pad button, pad axis or
 * keyboard key behind an action and can poll whether that input is newly active or held.
 * GameInputInfo and GameInputTuple bundle an input with its direction, menu-button flag and key
 * press. GameInput checks its sources in a fixed order: pad button first, then axis, then keyboard
 * key. Only the first one that is set is consulted, and the pad checks report false when the pad
 * is null or disconnected.
 */
using Franca;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace RalsaFen
{
    /// <summary>
    /// When info is omitted, Info is the zero-initialized GameInputInfo, not the result of that
    /// struct's constructor defaults.
    /// </summary>
    public readonly struct GameInputTuple
    {
        public readonly GameInput Event;
        public readonly GameInputInfo Info;
        public GameInputTuple(GameInput evt, GameInputInfo info = default)
        {
            this.Event = evt;
            this.Info = info;
        }
    }

    public readonly struct GameInputInfo
    {
        public readonly InputDirection Direction;
        public readonly bool IsMenuButton;
        public readonly KeyPress? Key;
        public GameInputInfo(InputDirection direction = InputDirection.None, bool isMenuButton = false, KeyPress? key = null)
        {
            this.Direction = direction;
            this.IsMenuButton = isMenuButton;
            this.Key = key;
        }
    }

    /// <summary>
    /// Struct that holds the device input that triggered an action and 
    /// the state of the input (if it was pressed or held down)
    /// </summary>
    public readonly struct GameInput : IEquatable<GameInput>
    {
        /// <summary>
        /// Axis-based input with no button or key, so HasInput and IsHeld take the axis branch.
        /// </summary>
        public GameInput(Gamepad gamepad, GamepadAxis? gamepadAxis, bool axisInverted, double lastAxisValue)
            : this(InputDevice.Gamepad, gamepad, null, null, gamepadAxis, axisInverted, lastAxisValue)
        {}
        /// <summary>
        /// The input a bind fired with: the pad button, or the keyboard key.
        /// </summary>
        public GameInput(InputEvent e)
            : this(e.Device, e.Gamepad, e.GamepadBind?.Button, e.KeyboardButton, null, false, 0)
        {}
        /// <summary>
        /// lastAxisValue is the earlier reading that IsHeld compares against.
        /// </summary>
        public GameInput(InputDevice device, Gamepad gamepad, GamepadButtons? gamepadButton, KeyboardButton keyboardButton, GamepadAxis? gamepadAxis, bool axisInverted, double lastAxisValue)
        {
            this.Device = device;
            this.GamepadButton = gamepadButton;
            this.Gamepad = gamepad;
            this.KeyboardButton = keyboardButton;
            this.GamepadAxis = gamepadAxis;
            this.AxisInverted = axisInverted;
            this.LastAxisValue = lastAxisValue;
        }

        /// <summary>
        /// Returns true if this input was just pressed
        /// </summary>
        public bool HasInput()
        {
            if (GamepadButton != null)
            {
                if (Gamepad == null || !Gamepad.Connected)
                    return false;
                return Gamepad[(GamepadButtons)GamepadButton].IsPressed;
            }
            else if (GamepadAxis != null)
            {
                if (Gamepad == null || !Gamepad.Connected)
                    return false;
                // The reading must pass AxisThreshold, 0.33, in the chosen direction, and an
                // inverted axis needs -0.33 or below. Example: -0.5 counts for an inverted axis,
                // while 0.2 counts for neither direction.
                double val = Gamepad[(GamepadAxis)GamepadAxis];
                if (AxisInverted)
                    return val <= -AxisThreshold;
                return val >= AxisThreshold;

            }
            else if (KeyboardButton != null)
            {
                return KeyboardButton.State == KeyState.Pressed;
            }
            return false;
        }

        /// <summary>
        /// Returns true when the input is being held down
        /// </summary>
        public bool IsHeld()
        {
            // Held means active both before and now: a button pressed now and last time, or a key
            // pressed in both states. For an axis, both LastAxisValue and the current reading must
            // be past the threshold. Example: last 0.5 and now 0.4 is held; last 0.2 and now 0.4
            // is new input but not held.
            if (GamepadButton != null)
            {
                if (Gamepad == null || !Gamepad.Connected)
                    return false;
                var btn = Gamepad[(GamepadButtons)GamepadButton];
                return btn.IsPressed && btn.WasPressed;
            }
            else if (GamepadAxis != null)
            {
                if (Gamepad == null || !Gamepad.Connected)
                    return false;
                double val = Gamepad[(GamepadAxis)GamepadAxis];
                if (AxisInverted)
                    return LastAxisValue <= -AxisThreshold && val <= -AxisThreshold;
                return LastAxisValue >= AxisThreshold && val >= AxisThreshold;
            }
            else if (KeyboardButton != null)
            {
                return KeyboardButton.LastState == KeyState.Pressed && KeyboardButton.State == KeyState.Pressed;
            }
            return false;
        }

        /// <summary>
        /// Equality ignores LastAxisValue, so two inputs from the same axis with different readings
        /// compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is GameInput other)
            {
                return Device == other.Device
                    && EqualityComparer<Gamepad>.Default.Equals(Gamepad, other.Gamepad)
                    && GamepadButton == other.GamepadButton
                    && EqualityComparer<KeyboardButton>.Default.Equals(KeyboardButton, other.KeyboardButton)
                    && GamepadAxis == other.GamepadAxis
                    && AxisInverted == other.AxisInverted;
            }
            return false;
        }
        public bool Equals(GameInput other)
        {
            return Device == other.Device
                && EqualityComparer<Gamepad>.Default.Equals(Gamepad, other.Gamepad)
                && GamepadButton == other.GamepadButton
                && EqualityComparer<KeyboardButton>.Default.Equals(KeyboardButton, other.KeyboardButton)
                && GamepadAxis == other.GamepadAxis
                && AxisInverted == other.AxisInverted;
        }
        public static bool operator ==(GameInput left, GameInput right)
        {
            return left.Equals(right);
        }
        public static bool operator !=(GameInput left, GameInput right)
        {
            return !(left == right);
        }

        public readonly InputDevice Device;
        public readonly Gamepad Gamepad;
        public readonly GamepadButtons? GamepadButton;
        public readonly KeyboardButton KeyboardButton;
        public readonly GamepadAxis? GamepadAxis;
        public readonly bool AxisInverted;
        public readonly double LastAxisValue;
        /// <summary>
        /// Axis magnitude at or beyond which an axis counts as pressed.
        /// </summary>
        public const double AxisThreshold = 0.33;
    }
}
