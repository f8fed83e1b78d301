/*
 * Plays a closing dialogue line and a victory emote for Yuzu, then picks the next step from the
 * active player. When Yuzu is active the game is started again as Kiri; with any other player it
 * returns to the title screen.
 */
using RalsaFen.Dialogue;
using System.Collections.Generic;

namespace RalsaFen.Scenes
{
    public class AdvanceToEnd : Scene
    {
        public class TempDialog : DialogSequence
        {
            public TempDialog(string povChar, bool povMirrored = false)
                : base(povChar, povMirrored)
            {
            }

            protected override void FillLines(List<DialogInfo> lines)
            {
                // The second argument is the active player's name as a cached string, looked up by
                // the enum's integer value; the third argument is null.
                lines.Add(new DialogInfo(DoneDidIt, StringCache.ToStringCached(Core.GameState.ActivePlayer, (int)Core.GameState.ActivePlayer), null));
            }

            public static string DoneDidIt = "You've completed the demo, thanks for playing! Don't forget to wishlist the game when you're done.";
        }

        public override IEnumerable<ISceneAction> Script()
        {
            yield return Dialogue(new TempDialog("Yuzu"));

            yield return VictoryEmote(Character.GetCharacter("Yuzu"));
        }

        protected override void OnFinish()
        {
            // IsEmpty is true only while Yuzu is active. That path clears the current overworld,
            // swaps to Kiri and starts the game again on the same GameState.
            if (IsEmpty)
            {
                Core.GameState.CurrentOverworld.ClearCurrent();

                Core.GameState.SwapPlayer(PlayerType.Kiri, false);

                Core.Container.StartGame(Core.GameState, true);
            }
            else
            {
                Core.Container.ChangeMode(new Titlescreen(Core.Container));
            }

        }

        public override bool IsEmpty =>
            Core.GameState.ActivePlayer == PlayerType.Yuzu;

        public override bool CanSuppress => false;
    }
}
