/*
 * Input directions with the same numeric values as Direction, member for member.
 */
namespace RalsaFen;

public enum InputDirection
{
    None,
    Left, Up, Right, Down
}
