/*
 * Reports whether grabbing is possible and whether grabbing a given entity has finished.
 */
using Franca;
using RalsaFen.Particles;
using RalsaFen.Sprites;

namespace RalsaFen.Entities
{
    public interface IGrabber
    {
        bool CanGrab { get; }
        bool IsFinishedGrabbing(Entity entity);
    }
}
