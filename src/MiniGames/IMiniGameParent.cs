/*
 * Host services a mini game calls: control polling with key repeat, screen and depth clearing, a
 * shared SpriteBatch and closing the mini game.
 */
using Franca;
using RalsaFen.MiniGames;
using System.Security.Principal;

namespace RalsaFen.MiniGames
{
    public interface IMiniGameParent
    {
        bool GetInput(Controls type);

        bool IsKeyRepeat(Controls type);

        void Clear(Color color, bool depth);

        void ClearDepth();

        void CloseMiniGame();

        SpriteBatch Batch { get; }
    }
}
