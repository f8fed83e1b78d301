/*
 * Lets a scene decide whether it can activate for a given Player.
 */
namespace RalsaFen.Scenes
{
    public interface IConditionalScene
    {
        bool CanActivate(Entities.Player player);
    }
}
