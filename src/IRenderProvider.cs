/*
 * Exposes the GameRenderer that an object draws through.
 */
namespace RalsaFen;

public interface IRenderProvider
{
    GameRenderer Renderer { get; }
}
