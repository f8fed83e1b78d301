namespace RalsaFen;

/// <summary>
/// Player forms; Yuzu and Kiri forms are separate.
/// </summary>
public enum PlayerState
{
    YuzuFox,
    YuzuDefault,
    YuzuEarth,
    YuzuShark,
    YuzuSnow,
    YuzuBird,
    YuzuDragon,
    YuzuArmor,

    YuzuSuperFox,

    KiriDefault,
    KiriStealth,
    KiriSnorkel,
    KiriScarf,
    KiriSuperFox,
}
