/*
 * Lets a falling block toggle its physics volume and receive FallingBlockState changes.
 */
using Franca;
using RalsaFen.Sprites;

namespace RalsaFen.Entities
{
    public interface IFallingBlock
    {
        bool HasPhysicsVolume { get; set; }
        void FallState(FallingBlockState state);
    }
}
