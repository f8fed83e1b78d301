/*
 * Identifies which keyboard or gamepad family the input comes from.
 */
namespace RalsaFen;

public enum ControllerType
{
    Keyboard,
    XboxGamepad,
    PlayStationGamepad,
    NintendoSwitchGamepad,
    SnesUsbGamepad,
    XInputGamepad
}
