/*
 * Exposes an entity's current ShellState as a read-only property.
 */
using RalsaFen.Particles;
using RalsaFen.Sprites;

namespace RalsaFen.Entities
{
    public interface IShellEntity
    {
        ShellState ShellState { get; }
    }
}
