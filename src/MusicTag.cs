/*
 * Labels a music track's role: base, super, shop or minigame, or None.
 */
namespace RalsaFen;

public enum MusicTag
{
    None,
    Base,
    Super,
    Shop,
    Minigame
}
