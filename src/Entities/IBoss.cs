/*
 * Marks a boss and says whether it may walk off the side of the world.
 */
namespace RalsaFen.Entities;

public interface IBoss
{
    bool WalkOffSideOfWorld { get; }
}
