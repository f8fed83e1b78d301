/*
 * Switches an entity to overworld use and exposes its overworld offset and level destination.
 */
using Franca;
using RalsaFen.Maps;

namespace RalsaFen.Entities
{
    public interface IOverworldEnt
    {
        void MakeOverworld();
        Vector2 OverworldOffset { get; }
        ZoneDestination Level { get; }
    }
}
