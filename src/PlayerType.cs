/*
 * Which character is played: Yuzu or Kiri.
 */
namespace RalsaFen;

public enum PlayerType
{
    Yuzu,
    Kiri,
}
