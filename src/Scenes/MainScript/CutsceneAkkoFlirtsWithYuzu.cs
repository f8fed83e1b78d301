/*
 * Scripts a shop scene played as Yuzu. Script is an iterator: each yield hands back one scene
 * action (a dialogue, emote, pause or walk), and the plain statements between yields run only when
 * the iterator is resumed, so where they sit decides when they happen. A hidden Elder actor is
 * spawned partway through and shown once Yuzu has walked to x 7. It then walks to x 8 and turns
 * toward Yuzu as she leaves for x 5.5, where she is hidden. Each nested Sequence class builds one
 * ordered block of spoken lines for a Dialogue call.
 */
using System.Collections.Generic;
using Franca;
using RalsaFen.Dialogue;
using RalsaFen.Entities;
using RalsaFen.Sprites;
using Franca.Localization;

namespace RalsaFen.Scenes.MainScript
{
  [SceneProperties(ForceDefaultPlayerSprite = true)]
  public class CutsceneAkkoFlirtsWithYuzu : Scene
  {
    public override string MapFile => "akko-shop-map";

    public override PlayerType? RequiredPlayer => PlayerType.Yuzu;

    public override IEnumerable<ISceneAction> Script()
    {
      Entity yuzu = Yuzu.GetEntity();
      Entity akko = Akko.GetEntity();

      // Sequence1 and Sequence2 keep the default povMirrored of false, while Sequences 3 to 5,
      // played after the Elder appears, pass true.
      yield return Dialogue(new Sequence1("Yuzu"));

      yield return Emote(Yuzu, 8, 1.0);
      yield return Emote(Akko, 1, 1.0);

      yield return Dialogue(new Sequence2("Yuzu"));

      // The Elder gets a fresh ID from Yuzu's map and starts at x 5.5 on Yuzu's Y, the same x Yuzu
      // walks back to before being hidden at the end.
      GenericPlayerActor elder = new GenericPlayerActor(yuzu.Map.MakeEntID(), JVal.Null, new Vector2(5.5, yuzu.Y), "Elder", Assets.Get<ISprite>(AssetType.ElderSprite), false);
      elder.Visible = false;
      Core.SpawnEntity(elder);
      // A zero-length pause still suspends the iterator once, which separates the spawn from the
      // first walk.
      yield return Pause(0.0);

      // For a Player, the callback turns off the forced top speed; for any other entity, "e as
      // Player" is null and the call is skipped. It also zeroes Yuzu's horizontal speed once she
      // is past x 7, so a step that lands at x 6.9 sets SpeedX to 0.
      yield return MoveEntityTo(yuzu, 7.0, Direction.Left, e =>
      {
        (e as Player)?.ForceMaxKiSpeed(false);
        if (yuzu.X < 7.0)
          yuzu.SpeedX = 0.0;
      });

      elder.Visible = true;
      yuzu.Jump(false);
      yuzu.SpeedX = 0.0;

      // While the Elder walks from x 5.5 to 8, the callback pushes Yuzu right at half her maximum
      // acceleration until she passes x 11 and then stops her. It also keeps her facing the Elder
      // and sets the Elder's SpeedZ to minus a tenth of its maximum acceleration. If GetMaxAccel
      // returned 2.0 for both, Yuzu's SpeedX would be 1.0 and the Elder's SpeedZ -0.2.
      yield return MoveEntityTo(elder, 8.0, Direction.Right, 0.5, e =>
      {
        if (yuzu.X <= 11.0)
          yuzu.SpeedX = Physics.GetMaxAccel(yuzu) * 0.5;
        else
          yuzu.SpeedX = 0.0;
        yuzu.Face(elder);
        elder.SpeedZ = Physics.GetMaxAccel(elder) * -0.1;
      });

      yield return Dialogue(new Sequence3("Yuzu", true));

      // These emotes are called on the entities rather than yielded, so the script goes straight
      // on to Sequence4 without waiting for them.
      akko.Emote(new EmoteAnim(1, 1.0));
      yuzu.Emote(new EmoteAnim(8, 1.0));

      yield return Dialogue(new Sequence4("Yuzu", true));

      elder.Emote(new EmoteAnim(1, 0.67));

      yield return Dialogue(new Sequence5("Yuzu", true));

      // Yuzu walks left to x 5.5, past the Elder near x 8. Once her X drops below the Elder's, for
      // example 7.9 against 8.0, the Elder turns to face her.
      yield return MoveEntityTo(yuzu, 5.5, Direction.Left, e =>
      {
        (e as Player)?.ForceMaxKiSpeed(false);
        if (yuzu.X < elder.X)
          elder.Face(yuzu);
      });

      yuzu.Visible = false;
    }

    protected override void OnFinish() => ExitToOverworld(true);

    [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 019, Sequence 01")]
    public class Sequence1 : DialogSequence
    {
      public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }

      [Localizable(false, null)]
      [LocMetadata("Character", "Yuzu", true)]
      public static string LineID1 = "It wasn't easy, but I found your flowers, Akko.";
      [Localizable(false, null)]
      [LocMetadata("Character", "Akko", true)]
      public static string LineID2 = "Thanks, Yuzu! It’s been a while since a cute girl brought me flowers.";

      protected override void FillLines(List<DialogSequence.DialogInfo> lines)
      {
        // Each entry pairs the line's text, the speaker name and a voice file. The voice file's
        // key is the nested class's full .NET name, with a plus between the outer and inner class,
        // followed by the field name, so Sequence1.LineID2 looks up a key ending
        // "CutsceneAkkoFlirtsWithYuzu+Sequence1.LineID2".
        lines.Add(new DialogSequence.DialogInfo(CutsceneAkkoFlirtsWithYuzu.Sequence1.LineID1, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneAkkoFlirtsWithYuzu+Sequence1.LineID1")));
        lines.Add(new DialogSequence.DialogInfo(CutsceneAkkoFlirtsWithYuzu.Sequence1.LineID2, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneAkkoFlirtsWithYuzu+Sequence1.LineID2")));
      }
    }

    [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 019, Sequence 02")]
    public class Sequence2 : DialogSequence
    {
      public Sequence2(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }

      [Localizable(false, null)]
      [LocMetadata("Character", "Akko", true)]
      public static string LineID1 = "You're so cute when you get all flustered, Yuzu!";
      [Localizable(false, null)]
      [LocMetadata("Character", "Yuzu", true)]
      public static string LineID2 = "I… um have to go. I’ll see you soon!";

      protected override void FillLines(List<DialogSequence.DialogInfo> lines)
      {
        lines.Add(new DialogSequence.DialogInfo(CutsceneAkkoFlirtsWithYuzu.Sequence2.LineID1, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneAkkoFlirtsWithYuzu+Sequence2.LineID1")));
        lines.Add(new DialogSequence.DialogInfo(CutsceneAkkoFlirtsWithYuzu.Sequence2.LineID2, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneAkkoFlirtsWithYuzu+Sequence2.LineID2")));
      }
    }

    [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 019, Sequence 03")]
    public class Sequence3 : DialogSequence
    {
      public Sequence3(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }

      [Localizable(false, null)]
      [LocMetadata("Character", "Elder", true)]
      public static string LineID1 = "Well, hello there. You must be that pretty young Pelteno that Miss Akko is always talking about.";

      protected override void FillLines(List<DialogSequence.DialogInfo> lines) => lines.Add(new DialogSequence.DialogInfo(CutsceneAkkoFlirtsWithYuzu.Sequence3.LineID1, "Elder", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneAkkoFlirtsWithYuzu+Sequence3.LineID1")));
    }

    [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 019, Sequence 04")]
    public class Sequence4 : DialogSequence
    {
      public Sequence4(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }

      [Localizable(false, null)]
      [LocMetadata("Character", "Yuzu", true)]
      public static string LineID1 = "…?";
      [Localizable(false, null)]
      [LocMetadata("Character", "Akko", true)]
      public static string LineID2 = "You shouldn’t tease Yuzu like that, Elder.";

      protected override void FillLines(List<DialogSequence.DialogInfo> lines)
      {
        lines.Add(new DialogSequence.DialogInfo(CutsceneAkkoFlirtsWithYuzu.Sequence4.LineID1, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneAkkoFlirtsWithYuzu+Sequence4.LineID1")));
        lines.Add(new DialogSequence.DialogInfo(CutsceneAkkoFlirtsWithYuzu.Sequence4.LineID2, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneAkkoFlirtsWithYuzu+Sequence4.LineID2")));
      }
    }

    [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 019, Sequence 05")]
    public class Sequence5 : DialogSequence
    {
      public Sequence5(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }

      [Localizable(false, null)]
      [LocMetadata("Character", "Elder", true)]
      public static string LineID1 = "Ha! I suppose that is your job, Miss Akko.";
      [Localizable(false, null)]
      [LocMetadata("Character", "Yuzu", true)]
      public static string LineID2 = "Um, I was just going, but it’s great to meet you. Bye!";

      protected override void FillLines(List<DialogSequence.DialogInfo> lines)
      {
        lines.Add(new DialogSequence.DialogInfo(CutsceneAkkoFlirtsWithYuzu.Sequence5.LineID1, "Elder", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneAkkoFlirtsWithYuzu+Sequence5.LineID1")));
        lines.Add(new DialogSequence.DialogInfo(CutsceneAkkoFlirtsWithYuzu.Sequence5.LineID2, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneAkkoFlirtsWithYuzu+Sequence5.LineID2")));
      }
    }
  }
}
