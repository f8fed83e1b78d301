/*
 * Plays a shop scene as Yuzu. The Script iterator runs Sequence1 and walks Yuzu right to x 13 and
 * back to 12.75, then turns her toward Akko for Sequence2. It then walks her off to x 5.5, hides
 * her, and plays Sequence3 from Akko's point of view with the mirrored flag set. Statements
 * between yields run only when the iterator resumes, so the Face and Visible changes land right
 * after the walk before them.
 */
using RalsaFen.Dialogue;
using RalsaFen.Entities;
using Franca.Localization;
using System.Collections.Generic;

namespace RalsaFen.Scenes.MainScript
{
  [SceneProperties(ForceDefaultPlayerSprite = true)]
  public class CutsceneAkkoNeedsaMcGuffin : Scene
  {
    public override string MapFile => "akko-shop-map";

    public override PlayerType? RequiredPlayer => PlayerType.Yuzu;

    public override IEnumerable<ISceneAction> Script()
    {
      Entity yuzu = Yuzu.GetEntity();
      // Akko is fetched only so that Yuzu can be turned toward her after the short walk.
      Entity akko = Akko.GetEntity();

      yield return Dialogue(new Sequence1("Yuzu"));

      // Yuzu goes right to x 13, pauses 0.25, and steps back left by 0.25 to 12.75. The last walk
      // is given Direction.Left, so Face is called after it to turn her toward Akko.
      yield return MoveEntityTo(yuzu, 13.0, Direction.Right);
      yield return Pause(0.25);
      yield return MoveEntityTo(yuzu, 12.75, Direction.Left);

      yuzu.Face(akko);

      yield return Dialogue(new Sequence2("Yuzu"));

      // This is the same exit as in the ghost scene: a walk to x 5.5 with the 1.25 argument, then
      // hiding.
      yield return MoveEntityTo(yuzu, 5.5, Direction.Left, 1.25);

      yuzu.Visible = false;

      // Sequence3 plays after Yuzu is hidden, so it is built with "Akko" as the point-of-view
      // character and the mirrored flag true, while the first two sequences use "Yuzu" with the
      // default false.
      yield return Dialogue(new Sequence3("Akko", true));
    }

    /// <summary>
    /// Calls EnterCurrentLevel, where the other two Akko scenes call ExitToOverworld(true).
    /// </summary>
    protected override void OnFinish() => EnterCurrentLevel();

    [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 017, Sequence 01")]
    public class Sequence1 : DialogSequence
    {
      public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }

      [Localizable(false, null)]
      [LocMetadata("Character", "Yuzu", true)]
      public static string LineID1 = "Hey Akko! I have another message for you.";
      [Localizable(false, null)]
      [LocMetadata("Character", "Akko", true)]
      public static string LineID2 = "Hey Yuzu! It's been a while. It’s great to see you again.";
      [Localizable(false, null)]
      [LocMetadata("Character", "Yuzu", true)]
      public static string LineID3 = "I was just here.";
      [Localizable(false, null)]
      [LocMetadata("Character", "Akko", true)]
      public static string LineID4 = "It's been months, Yuzu.";
      [Localizable(false, null)]
      [LocMetadata("Character", "Yuzu", true)]
      public static string LineID5 = "Really? It seems like just yesterday to me... anyhow, here's your message.";

      /// <summary>
      /// Five entries in field order, alternating between Yuzu and Akko, each with its voice file
      /// looked up by the "Outer+Nested.Field" key of its own field.
      /// </summary>
      protected override void FillLines(List<DialogSequence.DialogInfo> lines)
      {
        lines.Add(new DialogSequence.DialogInfo(CutsceneAkkoNeedsaMcGuffin.Sequence1.LineID1, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneAkkoNeedsaMcGuffin+Sequence1.LineID1")));
        lines.Add(new DialogSequence.DialogInfo(CutsceneAkkoNeedsaMcGuffin.Sequence1.LineID2, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneAkkoNeedsaMcGuffin+Sequence1.LineID2")));
        lines.Add(new DialogSequence.DialogInfo(CutsceneAkkoNeedsaMcGuffin.Sequence1.LineID3, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneAkkoNeedsaMcGuffin+Sequence1.LineID3")));
        lines.Add(new DialogSequence.DialogInfo(CutsceneAkkoNeedsaMcGuffin.Sequence1.LineID4, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneAkkoNeedsaMcGuffin+Sequence1.LineID4")));
        lines.Add(new DialogSequence.DialogInfo(CutsceneAkkoNeedsaMcGuffin.Sequence1.LineID5, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneAkkoNeedsaMcGuffin+Sequence1.LineID5")));
      }
    }

    [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 017, Sequence 02")]
    public class Sequence2 : DialogSequence
    {
      public Sequence2(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }

      [Localizable(false, null)]
      [LocMetadata("Character", "Akko", true)]
      public static string LineID1 = "Huh. It says that you’re supposed to bring me a snake gourd plant for my garden.";
      [Localizable(false, null)]
      [LocMetadata("Character", "Yuzu", true)]
      public static string LineID2 = "Aren’t those really rare?";
      [Localizable(false, null)]
      [LocMetadata("Character", "Akko", true)]
      public static string LineID3 = "They are, but they’re used in lots of alchemy recipes, especially healing potions.";
      [Localizable(false, null)]
      [LocMetadata("Character", "Akko", true)]
      public static string LineID4 = "If I could grow some, it would help a lot of people.";
      [Localizable(false, null)]
      [LocMetadata("Character", "Yuzu", true)]
      public static string LineID5 = "Oh. Well I guess I do owe you flowers after the first time we met, so I'll be back in two shakes of a tail!";

      protected override void FillLines(List<DialogSequence.DialogInfo> lines)
      {
        // LineID3 and LineID4 both belong to Akko, so two entries in a row name the same speaker.
        lines.Add(new DialogSequence.DialogInfo(CutsceneAkkoNeedsaMcGuffin.Sequence2.LineID1, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneAkkoNeedsaMcGuffin+Sequence2.LineID1")));
        lines.Add(new DialogSequence.DialogInfo(CutsceneAkkoNeedsaMcGuffin.Sequence2.LineID2, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneAkkoNeedsaMcGuffin+Sequence2.LineID2")));
        lines.Add(new DialogSequence.DialogInfo(CutsceneAkkoNeedsaMcGuffin.Sequence2.LineID3, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneAkkoNeedsaMcGuffin+Sequence2.LineID3")));
        lines.Add(new DialogSequence.DialogInfo(CutsceneAkkoNeedsaMcGuffin.Sequence2.LineID4, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneAkkoNeedsaMcGuffin+Sequence2.LineID4")));
        lines.Add(new DialogSequence.DialogInfo(CutsceneAkkoNeedsaMcGuffin.Sequence2.LineID5, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneAkkoNeedsaMcGuffin+Sequence2.LineID5")));
      }
    }

    [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 017, Sequence 03")]
    public class Sequence3 : DialogSequence
    {
      public Sequence3(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }

      [Localizable(false, null)]
      [LocMetadata("Character", "Akko", true)]
      public static string LineID1 = "I hope she gets the whole gourd so that I can make more potions, though flowers would be nice…";

      /// <summary>
      /// This single-line sequence adds its one entry in an expression body.
      /// </summary>
      protected override void FillLines(List<DialogSequence.DialogInfo> lines) => lines.Add(new DialogSequence.DialogInfo(CutsceneAkkoNeedsaMcGuffin.Sequence3.LineID1, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneAkkoNeedsaMcGuffin+Sequence3.LineID1")));
    }
  }
}
