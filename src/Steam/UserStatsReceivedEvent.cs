/*
 * Wraps Steam's stats-received callback; Failed is true for any result other than OK, and Result
 * exposes the raw code for logging.
 */
using Steamworks;

namespace RalsaFen.Steam
{
    public class UserStatsReceivedEvent : SteamEvent
    {
        private UserStatsReceived_t callback;

        public readonly bool Failed;

        public EResult Result => callback.m_eResult;

        public delegate void Handler(UserStatsReceivedEvent e);

        public UserStatsReceivedEvent(UserStatsReceived_t callback)
        {
            this.callback = callback;
            Failed = callback.m_eResult != EResult.k_EResultOK;
        }
    }
}
