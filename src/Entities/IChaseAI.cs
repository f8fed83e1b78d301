/*
 * AI that can start a chase, as its origin or not, and report whether it is chasing.
 */
namespace RalsaFen.Entities;

public interface IChaseAI
{
    void Chase(bool isChaseOrigin);
    bool IsChasing { get; }
}
