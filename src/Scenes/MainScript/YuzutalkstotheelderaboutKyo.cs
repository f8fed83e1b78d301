/*
 * Runs a one-off conversation in the elder's house for Yuzu. CanActivate allows it only while Yuzu
 * is the player, the seeking flag is set and the talked flag is not. Setup places Yuzu, spawns an
 * Elder actor on her row facing her, and hides the Assistant. Script plays a seven-line exchange.
 * OnFinish records the achieved flag and zones out through the map's exit trigger, falling back to
 * the village.
 */
using System;
using System.Collections.Generic;
using Franca;
using Franca.Localization;
using RalsaFen.Dialogue;
using RalsaFen.Entities;
using RalsaFen.Maps;
using RalsaFen.Sprites;
using RalsaFen.Transitions;

namespace RalsaFen.Scenes.MainScript
{
  [SceneProperties(ForceDefaultPlayerSprite = true)]
  public class YuzutalkstotheelderaboutKyo : Scene, IConditionalScene
  {
    /// <summary>
    /// CanActivate requires this flag to be present.
    /// </summary>
    public const string RequiredFlag = "Yuzu seeking Kyo for samurai";
    /// <summary>
    /// Added in OnFinish; once present, CanActivate returns false, so the scene does not trigger
    /// again.
    /// </summary>
    public const string AchievedFlag = "Yuzu talked to Elder about Kyo";

    public override string MapFile => "eldershouse";
    public override PlayerType? RequiredPlayer => PlayerType.Yuzu;

    public override void Setup()
    {
      var yuzu = Yuzu.GetEntity();
      yuzu.Pos3D = new Vector3(9.15, 10.25, 10.25);

      // The Elder spawns at X 15 on Yuzu's Y, which was just set to 10.25, so the two stand in
      // line; Face(yuzu) turns the Elder toward Yuzu at X 9.15.
      var elder = new GenericPlayerActor(yuzu.Map.MakeEntID(), JVal.Null, new Vector2(15.0, yuzu.Y),
        "Elder", Assets.Get<ISprite>(AssetType.ElderSprite), false);
      elder.Face(yuzu);
      Core.SpawnEntity(elder);

      var assistant = Character.GetEntity("Assistant", true);
      // Hidden only if found; a missing Assistant is simply skipped.
      if (assistant != null)
        assistant.Visible = false;
    }

    public override IEnumerable<ISceneAction> Script()
    {
      // Waits one frame so the spawned Elder gets an update before the dialogue opens.
      yield return null;

      yield return Dialogue(new Sequence1("Yuzu"));
    }

    [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 039, Sequence 01")]
    public class Sequence1 : DialogSequence
    {
        [Localizable(false), LocMetadata("Character", "Elder", true)]
        public static string LineID1 = "Hello, Miss Yuzu, how goes your quest to help Miss Akko?";

        [Localizable(false)]
        [LocMetadata("Character", "Yuzu", true)]
        public static string LineID2 = "It's going pretty good, but I’m here about something else.";

        [Localizable(false)]
        [LocMetadata("Character", "Elder", true)]
        public static string LineID3 = "Oh?";

        [Localizable(false)]
        [LocMetadata("Character", "Yuzu", true)]
        public static string LineID4 = "Yeah. I’m trying to find out about Lord Yamamoto’s son, Kyo.";

        [Localizable(false)]
        [LocMetadata("Character", "Elder", true)]
        public static string LineID5 = "Well, I do know Kyo. He’s a nice lad, unlike his evil father. You might have met him and not even realized it.";

        [Localizable(false)]
        [LocMetadata("Character", "Elder", true)]
        public static string LineID6 = "I can tell you about him if you'd like? You know how we old men love to tell stories, heh.";

        [Localizable(false)]
        [LocMetadata("Character", "Yuzu", true)]
        public static string LineID7 = "Yes, please!";

        public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored)
      {

      }
      protected override void FillLines(List<DialogInfo> lines)
      {
        lines.Add(new DialogInfo(LineID1, "Elder", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstotheelderaboutKyo+Sequence1.LineID1")));
        lines.Add(new DialogInfo(LineID2, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstotheelderaboutKyo+Sequence1.LineID2")));
        lines.Add(new DialogInfo(LineID3, "Elder", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstotheelderaboutKyo+Sequence1.LineID3")));
        lines.Add(new DialogInfo(LineID4, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstotheelderaboutKyo+Sequence1.LineID4")));
        lines.Add(new DialogInfo(LineID5, "Elder", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstotheelderaboutKyo+Sequence1.LineID5")));
        lines.Add(new DialogInfo(LineID6, "Elder", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstotheelderaboutKyo+Sequence1.LineID6")));
        lines.Add(new DialogInfo(LineID7, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstotheelderaboutKyo+Sequence1.LineID7")));
      }
    }

    protected override void OnFinish()
    {
      // Guarded so that a missing game state or flag set skips the flag instead of throwing.
      if (Core.GameState != null && Core.GameState.Flags != null)
      {
        Core.GameState.Flags.Add(AchievedFlag);
      }

      var yuzu = Yuzu.GetEntity();
      var dest = new ZoneDestination();

      if (yuzu != null && yuzu.Map != null)
      {
        // Takes the first zone trigger named "exit", in any letter case, and reads its destination
        // from the trigger data; later matches are ignored.
        foreach (var sa in yuzu.Map.SpecialAreas)
        {
          if (sa is Trigger t && t.Type == TriggerType.Zone && StringHelper.CaseInsensitiveComparer.Equals(t.Name, "exit"))
          {
            dest = ZoneDestination.FromJson(t.Data);
            break;
          }
        }
      }

      // Any destination without a map name, whether the initial one or one read from the trigger,
      // falls back to the village at the default point.
      if (dest.MapName == null)
      {
        dest = new ZoneDestination("village", default(PointF), false);
      }

      // Fades out over 1 s, pauses 0.05 s, then fades in over 0.25 s; StopMusic is set false for
      // this zone change.
      Core.Zone(dest, new FadeTransition(true, 1.0)
      {
        NextTransition = new FadeTransition(false, 0.25),
        TransitionPauseTime = TimeSpan.FromSeconds(0.05),
        StopMusic = false
      });
    }

    /// <summary>
    /// Null and non-Yuzu players are refused first; after that, GameState must exist, hold
    /// RequiredFlag and lack AchievedFlag, so Yuzu with both flags gets false.
    /// </summary>
    public bool CanActivate(Player player)
    {
      if (player == null)
        return false;

      if (player.Type != PlayerType.Yuzu)
        return false;

      return Core.GameState != null 
             && Core.GameState.HasFlag(RequiredFlag)
             && !Core.GameState.HasFlag(AchievedFlag);
    }
  }
}
