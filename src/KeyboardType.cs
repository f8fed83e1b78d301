/*
 * Keyboard layout choice: detect automatically, or force QWERTY, QWERTZ or AZERTY.
 */
namespace RalsaFen;

public enum KeyboardType
{
    Auto,
    Qwerty,
    Qwertz,
    Azerty,
}
