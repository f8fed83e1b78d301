
/*
 * Declares a single Throw call aimed along a RelativeOctant direction.
 */
namespace RalsaFen.Entities
{
    public interface IKiteNinja
    {
        void Throw(RelativeOctant octant);
    }
}
