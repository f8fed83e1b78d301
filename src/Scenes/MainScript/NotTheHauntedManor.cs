/*
 * Handles a two-stage talk with the SignVexed character. On the first visit both lines play; once
 * the flag has been set, only the second line repeats. Setup turns the character toward the
 * player, and Script adds the flag after the dialogue, so the short version is used from then on.
 */
using System;
using System.Collections.Generic;
using Franca;
using Franca.Localization;
using RalsaFen.Dialogue;
using RalsaFen.Entities;

namespace RalsaFen.Scenes.MainScript
{
  public class NotTheHauntedManor : Scene
  {
    public override bool CanSkip => false;
    public override bool CanSuppress => false;

    /// <summary>
    /// Its presence in GameState selects Sequence2; it is added again on every run, and whether
    /// duplicates are kept depends on the Flags collection.
    /// </summary>
    public const string Flag = "Not the haunted manor convo done";
    
    public override void Setup()
    {
      var vexed = Character.GetEntity("SignVexed", true);
      FacePlayer(vexed);
    }
    
    public override IEnumerable<ISceneAction> Script()
    {
      var vexed = Character.GetEntity("SignVexed", true);
      // A missing character ends the scene before the flag is added, so the full talk still plays
      // on the next visit.
      if (vexed == null)
        yield break;

      DialogSequence seq;

      if (!Core.GameState.HasFlag(Flag))
      {
        seq = new Sequence1("SignVexed", vexed.Mirror);
      }
      else
      {
        seq = new Sequence2("SignVexed", vexed.Mirror);
      }

      yield return Dialogue(seq);

      // Added only after the Dialogue yield resumes.
      Core.GameState.Flags.Add(Flag);
    }

    public class Sequence1 : DialogSequence
    {
      [Localizable(false), LocMetadata("Character", "SignVexed", true)]
      public static string LineID1 = "What? No, this isn’t the haunted manor, this is my house! If you want ghosts, just keep going down the road, you can't miss it.";

      [Localizable(false), LocMetadata("Character", "SignVexed", true)]
      public static string LineID2 = "I really need to talk to the Elder about the location of that sign...";
      public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored)
      {

      }
      protected override void FillLines(List<DialogInfo> lines)
      {
        lines.Add(new DialogInfo(LineID1, "SignVexed"));
        lines.Add(new DialogInfo(LineID2, "SignVexed"));
      }
    }

    public class Sequence2 : DialogSequence
    {
      public Sequence2(string povChar, bool povMirrored = false) : base(povChar, povMirrored)
      {

      }
      protected override void FillLines(List<DialogInfo> lines)
      {
        // Reuses Sequence1's field, so the repeated line stays one localized string.
        lines.Add(new DialogInfo(Sequence1.LineID2, "SignVexed"));
      }
    }
  }
}
