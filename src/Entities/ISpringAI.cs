/*
 * Reports spring state and height values and receives Pressed calls with the pressing entity.
 */
namespace RalsaFen.Entities
{
    public interface ISpringAI
    {
        void Pressed(Entity ent);
        bool Springing { get; }
        double SpringAlpha { get; }
        double SpringHeight { get; }
        double LastSpringHeight { get; }
    }
}
