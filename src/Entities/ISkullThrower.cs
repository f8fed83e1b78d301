
/*
 * Declares a Throw call that takes an integer direction.
 */
namespace RalsaFen.Entities
{
    public interface ISkullThrower
    {
        void Throw(int direction);
    }
}
