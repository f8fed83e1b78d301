/*
 * Splits key bindings into the gameplay and menu halves of BindType.
 */
namespace RalsaFen;

public enum BindCategory
{
    Gameplay,
    Menu
}
