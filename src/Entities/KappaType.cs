/*
 * Lists the two kappa variants, Fire and Water, as an enum.
 */
namespace RalsaFen.Entities
{
    public enum KappaType
    {
        Fire,
        Water,
    }
}
