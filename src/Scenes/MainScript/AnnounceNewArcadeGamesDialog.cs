/*
 * Runs a village scene in which Ren announces the arcade's games. Script stops Yuzu's motion,
 * turns Ren toward the player, moves the camera to a point offset 1.5 on Y from Ren, and plays one
 * dialogue. That dialogue opens with a fixed line, adds one Ren line per entry in GameLines, and
 * closes with a second fixed line.
 */
using System.Collections.Generic;
using Franca;
using Franca.Localization;
using RalsaFen.Dialogue;
using RalsaFen.Entities;

namespace RalsaFen.Scenes.MainScript
{
  public class AnnounceNewArcadeGamesDialog : Scene
  {
    /// <summary>
    /// Read by Sequence.FillLines when the dialogue builds its lines; each string becomes one Ren
    /// line between the two fixed lines, and null adds none.
    /// </summary>
    public List<string> GameLines { get; set; }    

    public override string MapFile => "village";

    public override bool CanSkip => false;
    public override bool CanSuppress => false;

    public override void Setup()
    {
      var ren = Character.GetEntity("Ren", true);
      FacePlayer(ren);
    }

    public override IEnumerable<ISceneAction> Script()
    {
      var yuzu = Yuzu.GetEntity();
      if (yuzu != null)
      {
        // Zeroes all three speed components so Yuzu does not keep drifting while the scene runs.
        yuzu.SpeedX = yuzu.SpeedY = yuzu.SpeedZ = 0.0;
      }
      
      var ren = Character.GetEntity("Ren", true);
      // FacePlayer runs before the null check, as it does in Setup; if Ren is missing, the scene
      // ends with no camera move and no dialogue.
      FacePlayer(ren);
      if (ren == null)
        yield break;

      yield return MoveCamera(ren.Position - new Vector2(0.0, 1.5), true, 0.25);
      yield return Dialogue(new Sequence(this, "Ren", ren.Mirror));
    }

    protected override void OnFinish()
    {
      Camera.Unlock();
    }

    public class Sequence : DialogSequence
    {
      [Localizable(false), LocMetadata("Character", "Ren", true)]
      public static string LineID1 = "We have new games at the arcade! Come and see!";
      
      
      [Localizable(false), LocMetadata("Character", "Ren", true)]
      public static string LineID2 = "Visit the arcade, play, and win great prizes!";
      
    
			AnnounceNewArcadeGamesDialog parent { get; set; }

      public Sequence(AnnounceNewArcadeGamesDialog parent, string povChar, bool povMirrored = false) : base(povChar, povMirrored)
      {
        this.parent = parent;
      }

      protected override void FillLines(List<DialogInfo> lines)
      {
        lines.Add(new DialogInfo(LineID1, "Ren"));
        // Game lines are passed as given text, unlike LineID1 and LineID2, which are localizable
        // fields.
        if (parent.GameLines != null)
        {
          foreach (var game in parent.GameLines)
          {
            lines.Add(new DialogInfo(game, "Ren"));
          }
        }
        lines.Add(new DialogInfo(LineID2, "Ren"));
      }
    }
  }
}
