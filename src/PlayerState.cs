/*
 * Playable forms for Yuzu and Kiri; most have a like-named sprite in AssetType.
 */
namespace RalsaFen;

public enum PlayerState
{
    YuzuFox,
    YuzuDefault,
    YuzuEarth,
    YuzuSnow,
    YuzuBird,
    YuzuDragon,
    YuzuArmor,
    YuzuShark,

    YuzuSuperFox,

    KiriDefault,
    KiriStealth,
    KiriScarf,
    KiriSnorkel,
    KiriSuperFox,
}
