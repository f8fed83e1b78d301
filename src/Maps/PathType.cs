/*
 * Path kinds: Default, plus the CircleX and CircleY variants.
 */
using Franca;

namespace RalsaFen.Maps
{
    public enum PathType
    {
        Default,
        CircleX,
        CircleY,
    }
}
