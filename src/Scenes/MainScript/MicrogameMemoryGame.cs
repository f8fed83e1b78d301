/*
 * Shows the Cat's introduction to the memory microgame: two voiced lines that the player cannot
 * skip or suppress. When the scene finishes, it starts the memory microgame if the current mode is
 * Game, and otherwise returns to the overworld.
 */
using System.Collections.Generic;
using Franca;
using Franca.Localization;
using RalsaFen.Dialogue;
using RalsaFen.Entities;
using RalsaFen.Maps;
using RalsaFen.MiniGames;
using RalsaFen.Transitions;

namespace RalsaFen.Scenes.MainScript
{
  public class MicrogameMemoryGame : Scene
  {
    /// <summary>
    /// Both are false, so the rules dialogue always plays before the microgame.
    /// </summary>
    public override bool CanSkip => false;
    public override bool CanSuppress => false;

    public override IEnumerable<ISceneAction> Script()
    {
      yield return Dialogue(new Sequence1("Cat", true));
    }

    protected override void OnFinish()
    {
      if (Core.CurrentMode is Game game)
      {
        // The microgame starts from OnFinish, so it begins only after the dialogue has ended.
        game.StartMicrogame(MicrogameType.MemoryGame);
      }
      else
      {
        // Fallback for a current mode that is not Game, where no microgame can be started.
        ExitToOverworld(true);
      }
    }

    [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 073, Sequence 01")]
    public class Sequence1 : DialogSequence
    {
        [Localizable(false), LocMetadata("Character", "Cat", true)]
        public static string LineID1 = "Let’s play a game!";

        [Localizable(false), LocMetadata("Character", "Cat", true)]
        public static string LineID2 = "Match two cards to win purrrizes! Choose wrong four times and the game ends.";

        public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored)
      {

      }
      protected override void FillLines(List<DialogInfo> lines)
      {
        // The voice key repeats the namespace, type and field as a literal string, so it does not
        // follow renames.
        lines.Add(new DialogInfo(LineID1, "Cat", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.MicrogameMemoryGame+Sequence1.LineID1")));
        lines.Add(new DialogInfo(LineID2, "Cat", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.MicrogameMemoryGame+Sequence1.LineID2")));
      }
    }
  }
}
