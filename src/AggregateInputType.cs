/*
 * Names the movement, button and menu actions that input is grouped into.
 */
namespace RalsaFen;

public enum AggregateInputType
{
    MoveDown,
    MoveUp,
    MoveLeft,
    MoveRight,
    MainButton,
    AltButton,
    SpecialButton,
    OpenUrl,

    Accept,
    Cancel,
    MenuSpecial,
    BackButton,

    StartButton,
}
