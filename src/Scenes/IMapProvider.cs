/*
 * Supplies a MapInstance through a read-only Map property.
 */
namespace RalsaFen.Scenes
{
    public interface IMapProvider
    {
        Maps.MapInstance Map { get; }
    }
}
