// Stand-in for Steamworks.NET's SteamFriends and SteamUtils (written from their callers).
using System;

namespace Steamworks
{
    public static class SteamFriends
    {
        /// <summary>
        /// The signed-in user is the one running the program.
        /// </summary>
        public static string GetPersonaName()
        {
            return Environment.UserName;
        }
    }

    public static class SteamUtils
    {
        public static AppId_t GetAppID()
        {
            return SteamAPI.AppId;
        }
    }
}
