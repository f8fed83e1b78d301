// Stand-in for Steamworks.NET's SteamAPI, Packsize and DllCheck: a running Steam client (written from their callers).
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamAPI
    {
        private static readonly Queue<Action> posted = new Queue<Action>();

        /// <summary>
        /// The app the client runs; the program counts as started through Steam.
        /// </summary>
        internal static AppId_t AppId { get; private set; }

        public static bool RestartAppIfNecessary(AppId_t appId)
        {
            AppId = appId;
            return false;
        }

        public static bool Init()
        {
            return true;
        }

        /// <summary>
        /// Delivers the results posted before this call to the registered callbacks; results
        /// posted while delivering wait for the next call.
        /// </summary>
        public static void RunCallbacks()
        {
            for (int count = posted.Count; count > 0; count--)
            {
                posted.Dequeue()();
            }
        }

        public static void Shutdown()
        {
            posted.Clear();
        }

        internal static void Post<T>(T result)
        {
            posted.Enqueue(() => Callback<T>.Dispatch(result));
        }
    }

    public static class Packsize
    {
        public static bool Test()
        {
            return true;
        }
    }

    public static class DllCheck
    {
        public static bool Test()
        {
            return true;
        }
    }
}
