/*
 * Announces arcade games that the player has unlocked but not yet been told about, through a
 * dialog fed with one description per such game. A game counts as new when its unlock flag is set
 * and its matching "Announced" flag is not. Building the dialog lines sets the Announced flag, so
 * each game is announced once. Setup shows Ren only while new games exist, and the scene reports
 * itself empty when there are none.
 */
using RalsaFen.Dialogue;
using RalsaFen.Entities;
using RalsaFen.MiniGames;
using RalsaFen.Scenes.MainScript;
using System.Collections.Generic;

namespace RalsaFen.Scenes
{
    public class AnnounceNewArcadeGames : Scene
    {
        /// <summary>
        /// Shared across calls: GetGameLines clears and refills this same list, so a list handed to
        /// an earlier dialog changes on the next call.
        /// </summary>
        private static List<string> gameLines;

        public override void Setup()
        {
            if (HasNewGames())
            {
                Entity ren = Character.GetEntity("Ren", true);

                if (ren != null)
                {
                    ren.Visible = true;
                }
            }
        }

        public override IEnumerable<ISceneAction> Script()
        {
            // GetGameLines runs after Setup's check and marks every listed game as announced. From
            // then on HasNewGames and IsEmpty report nothing new for those games.
            var script = new AnnounceNewArcadeGamesDialog()
            {
                GameLines = GetGameLines()
            };

            foreach (var a in script.Script())
            {
                yield return a;
            }
        }

        protected override void OnFinish()
        {
            Camera.Unlock();
        }

        private static string GetSeenFlagName(string flag)
        {
            // Example: the flag "Foo" gives "FooAnnounced".
            return StringCache.Format("{0}{1}", flag, "Announced", null, null);
        }

        private static List<string> GetGameLines()
        {
            gameLines = gameLines ?? new List<string>();
            gameLines.Clear();

            if (Core.GameState == null)
            {
                // With no game state the list comes back empty.
                return gameLines;
            }

            foreach (var flag in MiniGame.AllGameFlags)
            {
                var seenFlag = GetSeenFlagName(flag);

                if (Core.GameState.HasFlag(flag) && !Core.GameState.HasFlag(seenFlag))
                {
                    gameLines.Add(MiniGame.GetGameDescriptionFromFlag(flag));
                    Core.GameState.Flags.Add(seenFlag);
                }
            }

            return gameLines;
        }

        /// <summary>
        /// Yields each game flag followed by its Announced flag, two names per game.
        /// </summary>
        public static IEnumerable<string> GetAllFlags()
        {
            foreach (var flag in MiniGame.AllGameFlags)
            {
                yield return flag;

                yield return GetSeenFlagName(flag);
            }
        }

        private static bool HasNewGames()
        {
            if (Core.GameState == null)
            {
                return false;
            }

            var hasNew = false;

            foreach (var flag in MiniGame.AllGameFlags)
            {
                var seenFlag = GetSeenFlagName(flag);

                if (Core.GameState.HasFlag(flag) && !Core.GameState.HasFlag(seenFlag))
                {
                    hasNew = true;
                }
            }

            return hasNew;
        }

        public override bool CanSkip => false;

        public override bool CanSuppress => false;

        public override bool IsEmpty => !HasNewGames();
    }
}
