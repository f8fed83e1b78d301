/*
 * Lets a mode open or close its debug menu in response to input.
 */
namespace RalsaFen;

public interface IDebugMenuCapable
{
    void OpenCloseDebugMenu(GameInput e);
}
