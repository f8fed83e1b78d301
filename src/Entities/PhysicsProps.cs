/*
 * Holds seven movement values that are set once in the constructor and never change, since the
 * struct and its fields are readonly; GravUp and GravDown default to 1 when omitted.
 */
namespace RalsaFen.Entities
{
    public readonly struct PhysicsProps
    {
        public PhysicsProps(double horizontal, double vertical, double maxX, double maxY, double friction, double gravUp = 1, double gravDown = 1)
        {
            Horizontal = horizontal;
            Vertical = vertical;
            MaxX = maxX;
            MaxY = maxY;
            Friction = friction;
            GravUp = gravUp;
            GravDown = gravDown;
        }

        public readonly double Horizontal, Vertical, MaxX, MaxY, Friction, GravUp, GravDown;
    }
}
