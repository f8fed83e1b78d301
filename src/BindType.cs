/*
 * Names each rebindable action: Up through OpenInventory for gameplay, MenuUp through Menu3 for
 * menus.
 */
namespace RalsaFen;

public enum BindType
{
    Up,
    Left,
    Down,
    Right,

    Main,
    Alt,
    Special,
    OpenMenu,
    OpenInventory,

    MenuUp,
    MenuLeft,
    MenuDown,
    MenuRight,
    Accept,
    Cancel,
    Menu3,
}
