/*
 * Exposes the Player of a mode that has one.
 */
using RalsaFen.Entities;

namespace RalsaFen;

public interface IModeWithPlayer
{
    Player Player { get; }
}
