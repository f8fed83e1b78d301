/*
 * An IAnchor whose spring height and spring alpha can be set together.
 */
using Franca;

namespace RalsaFen.Entities
{
    public interface ISpring : IAnchor
    {
        void SetSpringHeight(double springHeight, double springAlpha);
    }
}
