/*
 * AI hook that receives the Entity which bonked it.
 */
namespace RalsaFen.Entities;

public interface IBangAI
{
    void Bonk(Entity bonkSource);
}
