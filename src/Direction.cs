/*
 * Four directions plus None; Rokurokubi keeps its look direction in this type.
 */
namespace RalsaFen;

public enum Direction
{
    None,
    Left, Up, Right, Down
}
