/*
 * Eight directions plus None, listed clockwise starting from Left.
 */
namespace RalsaFen.Entities {
    public enum RelativeOctant {
        None,
        Left,
        UpLeft,
        Up,
        UpRight,
        Right,
        BottomRight,
        Bottom,
        BottomLeft,
    }
}
