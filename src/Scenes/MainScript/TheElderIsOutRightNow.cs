/*
 * Has the Assistant tell the player that the Elder is out. Setup turns the Assistant toward the
 * player, and Script plays one voiced line if the Assistant exists. The scene cannot be skipped or
 * suppressed.
 */
using System.Collections.Generic;
using Franca;
using Franca.Localization;
using RalsaFen.Dialogue;
using RalsaFen.Entities;

namespace RalsaFen.Scenes.MainScript
{
  public class TheElderIsOutRightNow : Scene
  {
    public override bool CanSkip => false;
    public override bool CanSuppress => false;

    
    public override void Setup()
    {
      var assistant = Character.GetEntity("Assistant", true);
      FacePlayer(assistant);
    }
    
    public override IEnumerable<ISceneAction> Script()
    {
      var assistant = Character.GetEntity("Assistant", true);
      // With no Assistant on the map, no dialogue plays at all.
      if (assistant == null)
        yield break;

      yield return Dialogue(new Sequence1("Assistant", assistant.Mirror));
    }

    [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 075, Sequence 01")]
    public class Sequence1 : DialogSequence
    {
        [Localizable(false), LocMetadata("Character", "Assistant", true)]
        public static string LineID1 = "The Elder is out right now, please come back later.";

        public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored)
      {

      }
      protected override void FillLines(List<DialogInfo> lines)
      {
        // The voice key spells out this nested class path and field name as a literal.
        lines.Add(new DialogInfo(LineID1, "Assistant", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.TheElderIsOutRightNow+Sequence1.LineID1")));
      }
    }
  }
}
