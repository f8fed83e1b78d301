/*
 * A named map area whose bounds are given as a RectangleF.
 */
using Franca;

namespace RalsaFen.Maps
{
    public interface ISpecialArea
    {
        string Name { get; }
        RectangleF Area { get; }
    }
}
