/*
 * Plays Ren's arcade welcome, but only while Kiri is the active player, since the scene reports
 * itself empty otherwise. When it runs, it turns the nearest player toward Ren and plays two
 * voiced lines about games and exchanging tickets for coins.
 */
using System.Collections.Generic;
using Franca;
using Franca.Localization;
using RalsaFen.Dialogue;
using RalsaFen.Entities;
using RalsaFen.Scenes.Actions;

namespace RalsaFen.Scenes.MainScript
{
  public class ArcadeWelcome : Scene
  {
    /// <summary>
    /// Any active player other than Kiri makes this true.
    /// </summary>
    public override bool IsEmpty => Core.GetActivePlayer() != PlayerType.Kiri;

    public override IEnumerable<ISceneAction> Script()
    {
      var ren = Character.GetEntity("Ren", true);
      // The search starts at the origin with an unlimited radius, so any player on the map
      // qualifies; if either lookup is null, facing is skipped but the dialogue still plays.
      var plyr = Map.GetNearestPlayer(0.0, 0.0, double.MaxValue);
      if (plyr != null && ren != null)
        plyr.Face(ren);

      yield return Dialogue(new Sequence1("Ren", false));
    }

    [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 074, Sequence 01")]
    public class Sequence1 : DialogSequence
    {
        [Localizable(false), LocMetadata("Character", "Ren", true)]
        public static string LineID1 = "Welcome! Talk to my husband to play games, and talk to me to exchange your tickets for coins.";

        [Localizable(false), LocMetadata("Character", "Ren", true)]
        public static string LineID2 = "You’ll get one coin for every 10 tickets. Enjoy your stay!";

        public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored)
      {

      }
      protected override void FillLines(List<DialogInfo> lines)
      {
        // The voice key is a literal copy of the nested type and field name, so renaming either
        // one leaves the key unchanged.
        lines.Add(new DialogInfo(LineID1, "Ren", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.ArcadeWelcome+Sequence1.LineID1")));
        lines.Add(new DialogInfo(LineID2, "Ren", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.ArcadeWelcome+Sequence1.LineID2")));
      }
    }
  }
}
