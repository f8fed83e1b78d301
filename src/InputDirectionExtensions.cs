/*
 * Extension helpers that test AggregateMovement bit flags and convert or compare InputDirection
 * values. Each flag test masks one flag and compares the result, so it stays true when other flags
 * are also set. Forward picks Left or Right from the entity's Mirror flag. The InputDirection
 * switches map the four directions, and any other value falls to a neutral default.
 */
namespace RalsaFen
{
    public static class InputDirectionExtensions
    {
        public static bool Up(this AggregateMovement mov)    { return (mov & AggregateMovement.Up)    == AggregateMovement.Up; }
        public static bool Down(this AggregateMovement mov)  { return (mov & AggregateMovement.Down)  == AggregateMovement.Down; }
        public static bool Left(this AggregateMovement mov)  { return (mov & AggregateMovement.Left)  == AggregateMovement.Left; }
        public static bool Right(this AggregateMovement mov) { return (mov & AggregateMovement.Right) == AggregateMovement.Right; }

        /// <summary>
        /// Forward is relative to facing: a mirrored entity treats the Left flag as forward, and
        /// any other entity uses Right.
        /// </summary>
        public static bool Forward(this AggregateMovement mov, Entities.Entity entity)
        {
            if (entity.Mirror)
            {
                return (mov & AggregateMovement.Left) == AggregateMovement.Left;
            }
            else
            {
                return (mov & AggregateMovement.Right) == AggregateMovement.Right;
            }
        }

        /// <summary>
        /// True when either horizontal flag is set, including when both are set at once.
        /// </summary>
        public static bool LeftRight(this AggregateMovement mov) { return (mov & AggregateMovement.Left) == AggregateMovement.Left || (mov & AggregateMovement.Right) == AggregateMovement.Right; }

        /// <summary>
        /// Any value other than the four directions, such as None, maps to AggregateMovement.None,
        /// so the result holds at most one flag.
        /// </summary>
        public static AggregateMovement ToAggregate(this InputDirection dir)
        {
            switch (dir)
            {
                case InputDirection.Down:
                    return AggregateMovement.Down;
                case InputDirection.Left:
                    return AggregateMovement.Left;
                case InputDirection.Right:
                    return AggregateMovement.Right;
                case InputDirection.Up:
                    return AggregateMovement.Up;
                default:
                    return AggregateMovement.None;
            }
        }

        /// <summary>
        /// Only the four exact opposite pairs return true; None or any other value is never
        /// opposite to anything, not even to itself.
        /// </summary>
        public static bool IsOppositeFrom(this InputDirection a, InputDirection b)
        {
            switch (a)
            {
                case InputDirection.Down:
                    return b == InputDirection.Up;
                case InputDirection.Left:
                    return b == InputDirection.Right;
                case InputDirection.Right:
                    return b == InputDirection.Left;
                case InputDirection.Up:
                    return b == InputDirection.Down;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Directions outside the four map to None, so None stays None.
        /// </summary>
        public static InputDirection MakeOpposite(this InputDirection dir)
        {
            switch (dir)
            {
                case InputDirection.Down:
                    return InputDirection.Up;
                case InputDirection.Left:
                    return InputDirection.Right;
                case InputDirection.Right:
                    return InputDirection.Left;
                case InputDirection.Up:
                    return InputDirection.Down;
                default:
                    return InputDirection.None;
            }
        }
    }
}
