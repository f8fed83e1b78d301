/*
 * Carries whether the Steam overlay opened or closed; the callback's byte flag counts as active
 * when it is nonzero.
 */
using Steamworks;

namespace RalsaFen.Steam
{
    public class OverlayEvent : SteamEvent
    {
        public readonly bool Activated;

        public delegate void Handler(OverlayEvent e);

        public OverlayEvent(GameOverlayActivated_t callback) : this(callback.m_bActive != 0) { }
        public OverlayEvent(bool activated) => this.Activated = activated;
    }
}
