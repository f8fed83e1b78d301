/*
 * Lets a mode say whether cheats may currently be activated.
 */
namespace RalsaFen;

public interface IActivateCheatsMode
{
    bool CanActivateCheats { get; }
}
