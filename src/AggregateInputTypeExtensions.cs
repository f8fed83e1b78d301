/*
 * Caches every AggregateInputType value once, sorted by its underlying integer.
 */
using System.Linq;

namespace RalsaFen
{
    public static class AggregateInputTypeExtensions
    {
        public static readonly AggregateInputType[] EnumValues = Franca.EnumHelper.GetValues<AggregateInputType>().OrderBy(v => (int)v).ToArray();
    }
}
