/*
 * Shows the Cat's introduction to the wheel of fortune microgame as two voiced, unskippable lines.
 * On finish it starts that microgame when a Game mode is current, and otherwise exits to the
 * overworld.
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
  public class MicrogameWheelofFortune : Scene
  {
    /// <summary>
    /// Neither skipping nor suppressing is allowed, so the microgame is always preceded by this
    /// dialogue.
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
        // Launched only once the dialogue has ended, from OnFinish.
        game.StartMicrogame(MicrogameType.WheelOfFortune);
      }
      else
      {
        // Used when the current mode is not Game.
        ExitToOverworld(true);
      }
    }

    [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 072, Sequence 01")]
    public class Sequence1 : DialogSequence
    {
        [Localizable(false), LocMetadata("Character", "Cat", true)]
        public static string LineID1 = "Let’s play a game!";

        [Localizable(false), LocMetadata("Character", "Cat", true)]
        public static string LineID2 = "Spin the wheel and win great purrrizes!";

        public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored)
      {

      }
      protected override void FillLines(List<DialogInfo> lines)
      {
        // The voice keys are literal copies of this class path plus the field name.
        lines.Add(new DialogInfo(LineID1, "Cat", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.MicrogameWheelofFortune+Sequence1.LineID1")));
        lines.Add(new DialogInfo(LineID2, "Cat", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.MicrogameWheelofFortune+Sequence1.LineID2")));
      }
    }
  }
}
