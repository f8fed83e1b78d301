/*
 * Steps a grid point one cell in a direction, for both direction types, and returns any other
 * direction value's point unchanged.
 */
using Franca;

namespace RalsaFen
{
    public static class PointExtensions
    {
        public static Point Offset(this Point p, InputDirection dir)
        {
            // Y grows downward: Up from (3, 5) gives (3, 4) and Down gives (3, 6).
            switch (dir)
            {
                case InputDirection.Up:
                    return new Point(p.X, p.Y - 1);
                case InputDirection.Down:
                    return new Point(p.X, p.Y + 1);
                case InputDirection.Left:
                    return new Point(p.X - 1, p.Y);
                case InputDirection.Right:
                    return new Point(p.X + 1, p.Y);
                // Covers every value other than the four cardinal directions, such as None.
                default:
                    return p;
            }
        }

        public static Point Offset(this Point p, Direction dir)
        {
            switch (dir)
            {
                case Direction.Up:
                    return new Point(p.X, p.Y - 1);
                case Direction.Down:
                    return new Point(p.X, p.Y + 1);
                case Direction.Left:
                    return new Point(p.X - 1, p.Y);
                case Direction.Right:
                    return new Point(p.X + 1, p.Y);
                default:
                    return p;
            }
        }
    }
}
