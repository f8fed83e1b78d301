/*
 * Scene step with start and end hooks, state and camera updates, rendering and an active flag.
 */
using Franca;

namespace RalsaFen.Scenes
{
    public interface ISceneAction
    {
        void Update();
        void UpdateCamera(GameRenderer renderer);
        void Render(SpriteBatch batch);
        void OnStart();
        void OnEnd();
        bool IsActive { get; }
    }
}
