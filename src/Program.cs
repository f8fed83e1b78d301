using System;
using System.Collections.Generic;
using System.Linq;
using RalsaFen.Steam;

namespace RalsaFen
{
    public static class Program
    {
        /// <summary>
        /// Steamworks' test app; the game's own Steam app ID is not in its source.
        /// </summary>
        public const uint SteamAppID = 480;

        public static bool EnableCheats;
        public static bool ShowFPS;
        public static bool ShowKeyPresets;
        public static bool SteamDeck;

        /// <summary>
        /// Flags are read before the Container exists, since GamePlatform reads SteamDeck once.
        /// </summary>
        public static void Main(string[] args)
        {
            CommandLineArguments.Args = args;
            EnableCheats = args.Contains("-EnableCheats", StringComparer.OrdinalIgnoreCase);
            ShowFPS = args.Contains("-ShowFPS", StringComparer.OrdinalIgnoreCase);
            ShowKeyPresets = args.Contains("-ShowKeyPresets", StringComparer.OrdinalIgnoreCase);
            SteamDeck = args.Contains("-SteamDeck", StringComparer.OrdinalIgnoreCase);

            ISteamManager steam = new SteamManager(SteamAppID);
            SteamInitResult result = steam.Initialize();
            // Steam starts the game again through the client, so this run ends.
            if (result == SteamInitResult.RestartRequired)
            {
                return;
            }
            // Without Steam the dummy stands in, and achievements report not properly initialized.
            if (result == SteamInitResult.Failed)
            {
                steam = new SteamDummy();
                steam.Initialize();
            }

            SteamAchievementManager achievements = new SteamAchievementManager(steam);
            Core.SetAchievementManager(achievements);
            achievements.InitAchievements();

            DeviceConfig.Load();
            new Container("RalsaFen", Core.ScreenWidth, Core.ScreenHeight, new List<string>(args)).Run();
            achievements.Shutdown();
        }
    }
}
