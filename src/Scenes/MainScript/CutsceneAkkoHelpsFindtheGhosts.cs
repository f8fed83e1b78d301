/*
 * Plays a short shop scene as Yuzu: the Script iterator yields one dialogue, then a walk of Yuzu
 * to x 5.5, then hides her, and OnFinish calls ExitToOverworld(true). All nine spoken lines come
 * from the single nested Sequence1, whose FillLines lists them in order with their speaker and
 * voice file.
 */
using RalsaFen.Dialogue;
using RalsaFen.Entities;
using Franca.Localization;
using System.Collections.Generic;

namespace RalsaFen.Scenes.MainScript
{
  [SceneProperties(ForceDefaultPlayerSprite = true)]
  public class CutsceneAkkoHelpsFindtheGhosts : Scene
  {
    public override string MapFile => "akko-shop-map";

    /// <summary>
    /// Wrapping the value in new PlayerType?(...) gives the same result as the implicit conversion
    /// used by the sibling scenes.
    /// </summary>
    public override PlayerType? RequiredPlayer => new PlayerType?(PlayerType.Yuzu);

    public override IEnumerable<ISceneAction> Script()
    {
      Entity yuzu = Yuzu.GetEntity();

      yield return Dialogue(new Sequence1("Yuzu"));

      // Unlike the walks in the flirting scene, this one passes a fourth numeric argument, 1.25,
      // the same value the McGuffin scene uses for its exit walk to x 5.5.
      yield return MoveEntityTo(yuzu, 5.5, Direction.Left, 1.25);

      // Hiding is a plain statement, so it takes effect only after the yielded walk has been
      // handed back and the iterator resumed.
      yuzu.Visible = false;
    }

    protected override void OnFinish() => ExitToOverworld(true);

    /// <summary>
    /// Follows the same label pattern as the other scenes, with this scene's own number and
    /// sequence 01.
    /// </summary>
    [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 015, Sequence 01")]
    public class Sequence1 : DialogSequence
    {
      public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }

      /// <summary>
      /// The explicit (string)null cast gives the same argument as the bare null in the other
      /// scenes' attributes.
      /// </summary>
      [Localizable(false, (string)null)]
      [LocMetadata("Character", "Akko", true)]
      public static string LineID1 = "Hey Yuzu! What's the mission this time?";
      [Localizable(false, (string)null)]
      [LocMetadata("Character", "Yuzu", true)]
      public static string LineID2 = "Hey Akko! I have to give a message to Lord Yamamoto, but I don't know where he is.";
      [Localizable(false, (string)null)]
      [LocMetadata("Character", "Akko", true)]
      public static string LineID3 = "Are you sure? That's the old lord of the village who was killed in the war.";
      [Localizable(false, (string)null)]
      [LocMetadata("Character", "Yuzu", true)]
      public static string LineID4 = "Is he a ghost? Because I’ve read a lot of books about ghosts!";
      [Localizable(false, (string)null)]
      [LocMetadata("Character", "Akko", true)]
      public static string LineID5 = "Maybe, there are a bunch of ghosts in that haunted manor outside of town.";
      [Localizable(false, (string)null)]
      [LocMetadata("Character", "Yuzu", true)]
      public static string LineID6 = "I bet that’s the place, thanks!";
      [Localizable(false, (string)null)]
      [LocMetadata("Character", "Akko", true)]
      public static string LineID7 = "Be careful Yuzu, that place is really dangerous.";
      [Localizable(false, (string)null)]
      [LocMetadata("Character", "Akko", true)]
      public static string LineID8 = "I won't be there to rescue you if you get in trouble, this time.";
      [Localizable(false, (string)null)]
      [LocMetadata("Character", "Yuzu", true)]
      public static string LineID9 = "Don't worry! I'll be back in two shakes of a tail.";

      /// <summary>
      /// There are nine entries, one per field and in field order. Akko speaks LineID7 and LineID8
      /// back to back, so two consecutive entries carry the same speaker.
      /// </summary>
      protected override void FillLines(List<DialogSequence.DialogInfo> lines)
      {
        // The voice key is built from the outer and nested class names joined by a plus, then the
        // field name, so renaming a class or field changes the key that is looked up.
        lines.Add(new DialogSequence.DialogInfo(CutsceneAkkoHelpsFindtheGhosts.Sequence1.LineID1, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneAkkoHelpsFindtheGhosts+Sequence1.LineID1")));
        lines.Add(new DialogSequence.DialogInfo(CutsceneAkkoHelpsFindtheGhosts.Sequence1.LineID2, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneAkkoHelpsFindtheGhosts+Sequence1.LineID2")));
        lines.Add(new DialogSequence.DialogInfo(CutsceneAkkoHelpsFindtheGhosts.Sequence1.LineID3, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneAkkoHelpsFindtheGhosts+Sequence1.LineID3")));
        lines.Add(new DialogSequence.DialogInfo(CutsceneAkkoHelpsFindtheGhosts.Sequence1.LineID4, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneAkkoHelpsFindtheGhosts+Sequence1.LineID4")));
        lines.Add(new DialogSequence.DialogInfo(CutsceneAkkoHelpsFindtheGhosts.Sequence1.LineID5, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneAkkoHelpsFindtheGhosts+Sequence1.LineID5")));
        lines.Add(new DialogSequence.DialogInfo(CutsceneAkkoHelpsFindtheGhosts.Sequence1.LineID6, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneAkkoHelpsFindtheGhosts+Sequence1.LineID6")));
        lines.Add(new DialogSequence.DialogInfo(CutsceneAkkoHelpsFindtheGhosts.Sequence1.LineID7, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneAkkoHelpsFindtheGhosts+Sequence1.LineID7")));
        lines.Add(new DialogSequence.DialogInfo(CutsceneAkkoHelpsFindtheGhosts.Sequence1.LineID8, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneAkkoHelpsFindtheGhosts+Sequence1.LineID8")));
        lines.Add(new DialogSequence.DialogInfo(CutsceneAkkoHelpsFindtheGhosts.Sequence1.LineID9, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneAkkoHelpsFindtheGhosts+Sequence1.LineID9")));
      }
    }
  }
}
