/*
 * Eight villager variants, split into human, beast and senior groups.
 */
namespace RalsaFen.Entities
{
    public enum VillagerType
    {
        Human1,
        Human2,
        Beast1,
        Beast2,
        Beast3,
        Beast4,
        Senior1,
        Senior2,
    }
}
