/*
 * Decides once, in the static constructor, whether the game is on Steam Deck, from either
 * environment variable or Program.SteamDeck, and logs which source set it.
 */
using System;

namespace RalsaFen
{

public static class GamePlatform
{
	static GamePlatform()
	{
		bool steamDeck = Environment.GetEnvironmentVariable("SteamTenfoot") == "1" || Environment.GetEnvironmentVariable("SteamDeck") == "1";

		IsSteamDeck = steamDeck || Program.SteamDeck;
		if (IsSteamDeck) {
			if (steamDeck) {
				Console.WriteLine("Running on Steam Deck");
			} else if (Program.SteamDeck) {
				Console.WriteLine("Running on Steam Deck (forced via command line)");
			}
		}
	}

	public static bool IsSteamDeck { get; private set; }
}

}
