/*
 * Lists the three spearman variants: Soldier, Captain and Cadet.
 */
namespace RalsaFen.Entities
{
    public enum SpearmanType
    {
        Soldier,
        Captain,
        Cadet,
    }
}
