/*
 * Wraps Steam's stats-stored callback, flagging any non-OK result as Failed.
 */
using Steamworks;

namespace RalsaFen.Steam
{
    public class UserStatsStoredEvent : SteamEvent
    {
        public delegate void Handler(UserStatsStoredEvent e);
        
        private UserStatsStored_t callback;

        public readonly bool Failed;
        public readonly bool ValidationFailure;

        public EResult Result => callback.m_eResult;

        public UserStatsStoredEvent(UserStatsStored_t callback)
        {
            this.callback = callback;
            Failed = callback.m_eResult != EResult.k_EResultOK;
            if (Failed)
            {
                // InvalidParam is the result Steam reports when some stats failed validation;
                // SteamStats reloads its stats in that case.
                ValidationFailure = (callback.m_eResult == EResult.k_EResultInvalidParam);
            }
        }
    }
}
