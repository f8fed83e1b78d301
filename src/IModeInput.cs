using Franca;

namespace RalsaFen;

/// <summary>
/// Mode input handlers; each returns whether the input was consumed.
/// </summary>
public interface IModeInput
{
    // for actual game input
    bool Move(InputDirection dir, bool held, GameInput e);
    bool MainButton(bool held, GameInput e);
    bool AltButton(bool held, GameInput e);
    bool SpecialButton(bool held, GameInput e);
    bool BackButton(GameInput e, bool held);

    // for game + menu
    bool StartButton(GameInput e);

    // for menu input
    bool Navigate(InputDirection dir, GameInput e);
    bool Accept(GameInput e);
    bool Cancel(GameInput e);
    bool MenuSpecial(GameInput e);
    bool OpenUrl(InputDevice device, GameInput e);

    // for instant key presses
    bool KeyPress(KeyPress key);
}
