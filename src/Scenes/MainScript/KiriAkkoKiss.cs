/*
 * Plays a night cutscene on the dance map with Yuzu as the required player. Setup swaps in the
 * night tileset, places Yuzu, Kiri and Akko at fixed 3D positions, gives Yuzu a stealth palette,
 * locks the camera and hides every non-player entity. Script reveals Kiri and Akko, walks them
 * left to meeting points with eased vertical drift, and steps Kiri closer in two moves. It then
 * merges the pair into one combined sprite for two emotes. Finally it pans to Yuzu, fades her out
 * of stealth, plays victory music and an emote, and fades the game out before OnFinish switches to
 * Credits.
 */
using System;
using System.Collections.Generic;
using Franca;
using Easing = Franca.Easing;
using RalsaFen.Dialogue;
using RalsaFen.Entities;
using RalsaFen.Maps;
using RalsaFen.Scenes.Actions;
using RalsaFen.Sprites;
using RalsaFen.Transitions;

namespace RalsaFen.Scenes.MainScript
{
  [SceneProperties(ForceDefaultPlayerSprite = true)]
  public class KiriAkkoKiss : Scene
  {
    public override string MapFile => "village-dance";
    public override PlayerType? RequiredPlayer => PlayerType.Yuzu;

    public override void Setup()
    {
      Map.OverwriteTileset("village-tileset", "village-tileset-night");

      var yuzu = Yuzu.GetEntity();

      var kiri = Kiri.GetEntity();
      var akko = Akko.GetEntity();

      yuzu.HasDropShadow = kiri.HasDropShadow = akko.HasDropShadow = false;

      yuzu.Pos3D = new Vector3(38.5, 22.0, 25.0);
      kiri.Pos3D = new Vector3(63.25, 30.0, 30.0);
      akko.Pos3D = new Vector3(63.5, 31.0, 31.0);

      yuzu.Emote(new EmoteAnim(15, 1.0, false, true));
      yuzu.Pal = Palette.GetPalette("yuzu-stealth");

      Camera.Lock();
      Camera.CenterOn(new Vector2(47.0, 28.0) * Core.TileSize);

      // Players stay visible; Kiri and Akko are made visible explicitly in Script after the
      // opening pause.
      foreach (var e in Map.Entities)
      {
        if (e is Player)
          continue;

        e.Visible = false;
      }
    }

    public override IEnumerable<ISceneAction> Script()
    {
      var yuzu = Yuzu.GetEntity();

      var kiri = Kiri.GetEntity();
      var akko = Akko.GetEntity();

      Audio.PlayMusic(AssetType.MusCrickets, true, MusicTag.Base);

      yield return Pause(2.0);

      kiri.Visible = true;
      akko.Visible = true;

      var kiriFromX = kiri.X;
      var kiriFromY = kiri.Y;
      // Both targets share row 28.5, and Kiri stops at 47.75 while Akko stops at 49.5625, which
      // leaves them 1.8125 apart.
      var kiriToX = 47.75;
      var kiriToY = 28.5;
      var akkoFromX = akko.X;
      var akkoFromY = akko.Y;
      var akkoToX = 49.5625;
      var akkoToY = 28.5;

      var joinActions = new List<ParallelActionInfo>();
      joinActions.Add(new ParallelActionInfo(
        new MoveEntityTo(kiri, kiriToX, Direction.Left, 0.65,
        e =>
        {
          // Pins Kiri once X passes the target and zeroes her speed; facing right turns her toward
          // Akko, who stops at a larger X.
          if (e.X <= kiriToX)
          {
            e.X = kiriToX;
            e.SpeedX = e.SpeedY = e.SpeedZ = 0.0;
            e.Face(Direction.Right);
          }
          var distance = kiriToX - kiriFromX;
          // Progress along X drives Y and Z. The distance is negative, but so is the numerator, so
          // alpha stays positive. For example, Kiri starts at X 63.25 and must move -15.5; at X
          // 55.5 alpha is 0.5, and SineEase.Out has already moved Y past half of its gap.
          var alpha = Calc.Clamp((kiri.X - kiriFromX) / distance, 0.0, 1.0);
          e.Z = e.Y = Calc.Lerp(kiriFromY, kiriToY, Easing.SineEase.Out.Ease(alpha));
        })));
      joinActions.Add(new ParallelActionInfo(
        new MoveEntityTo(akko, akkoToX, Direction.Left, 0.6,
        e =>
        {
          if (e.X <= akkoToX)
          {
            e.X = akkoToX;
            e.SpeedX = e.SpeedY = e.SpeedZ = 0.0;
          }
          var distance = akkoToX - akkoFromX;
          var alpha = Calc.Clamp((akko.X - akkoFromX) / distance, 0.0, 1.0);
          e.Z = e.Y = Calc.Lerp(akkoFromY, akkoToY, Easing.SineEase.Out.Ease(alpha));
        })));

      yield return new ParallelActions(joinActions);

      // Re-applies the final poses after both moves, since each callback pins its entity only when
      // it actually crosses the target.
      kiri.Face(Direction.Right);
      kiri.X = kiriToX;
      kiri.Y = kiri.Z = kiriToY;
      akko.X = akkoToX;
      akko.Y = akko.Z = akkoToY;

      yield return Pause(1.5);

      var kiriKissX = 48.375;
      // The midpoint of 47.75 and 48.375 is 48.0625, so Kiri closes the 0.625 gap in two steps of
      // 0.3125 with a pause between them.
      var kiriMidX = (kiriKissX + kiriToX) / 2.0;

      yield return MoveEntityTo(kiri, kiriMidX, Direction.Right, 0.5,
        e =>
        {
          if (e.X >= kiriMidX)
          {
            e.X = kiriMidX;
            e.SpeedX = e.SpeedY = e.SpeedZ = 0.0;
          }
        });

      yield return Pause(2.0);

      yield return MoveEntityTo(kiri, kiriKissX, Direction.Right, 0.4,
        e =>
        {
          if (e.X >= kiriKissX)
          {
            e.X = kiriKissX;
            e.SpeedX = e.SpeedY = e.SpeedZ = 0.0;
          }
        });

      yield return Pause(1.0);

      // Kiri moves to the average of both positions and Akko is hidden, so the combined sprite
      // stands for the pair.
      kiri.Pos3D = (kiri.Pos3D + akko.Pos3D) / 2.0;
      akko.Visible = false;

      kiri.SetSprite(Assets.Get<ISprite>(AssetType.KiriAkkoSprite));
      kiri.Emote(new EmoteAnim(1));
      // Yields one frame at a time until each emote ends, so emote 2 starts only after emote 1
      // finishes.
      while (kiri.IsEmoting)
        yield return null;
      kiri.Emote(new EmoteAnim(2));
      while (kiri.IsEmoting)
        yield return null;

      yield return MoveCamera(yuzu.Position, true, 2.5);

      // Yuzu unstealth
      var unstealth = Palette.GetPaletteNamesStartingWith("yuzu-unstealth");
      if (unstealth != null && unstealth.Length > 0)
      {
        var unstealthTime = TimeSpan.Zero;
        var unstealthDur = TimeSpan.FromSeconds(0.5);
        while (true)
        {
          // Elapsed time over 0.5 s selects a palette by proportion; with 4 palettes, alpha 0.6
          // gives Lerp 2.4, which becomes index 2. The clamp keeps the index within the array.
          var alpha = Calc.Alpha(unstealthTime, unstealthDur, true);
          if (alpha >= 1.0) break;
          var i = Calc.Clamp((int)Calc.Lerp(0, unstealth.Length, alpha), 0, unstealth.Length - 1);
          yuzu.Pal = Palette.GetPalette(unstealth[i]);
          yield return null;
          // Time advances after the yield, so the first frame shows palette 0.
          unstealthTime += Time.GameElapsed;
        }
      }

      // The default palette is set whether or not any unstealth palettes were found.
      yuzu.Pal = Palette.DefaultPalette;

      yield return Pause(0.25);

      PlayMusic(AssetType.MusVictory, true);
      // Real time is used here, matching the Time.Real check in the fade loop below.
      var musicStartTime = Time.Real;

      if (yuzu is Yuzu yuzuPlayer)
        yuzu.Emote(new EmoteAnim(yuzuPlayer.VictoryEmote, TimeSpan.FromSeconds(-1), yuzuPlayer.VictoryAnimSpeed, false));
      
      // Waits until the victory emote ends or freezes permanently on its frame.
      while (yuzu.IsEmoting && !yuzu.IsEmotePermaFrozen)
        yield return null;

      if (Core.CurrentMode is Game game)
      {
        var endedByUser = false;
        var fadeDur = 8.0;
        var fadeEndTime = TimeSpan.FromSeconds(21.5);

        while (true)
        {
          var progress = Time.Real - musicStartTime;
          if (progress >= fadeEndTime)
            break;
          // The fade begins 8 s after the music starts and spans 21.5 - 8 = 13.5 s; at 14.75 s the
          // alpha term is 6.75 / 13.5 = 0.5, so game.Alpha is 0.5.
          var alpha = Calc.Alpha(progress - TimeSpan.FromSeconds(fadeDur), fadeEndTime.TotalSeconds - fadeDur, true);

          game.Alpha = 1.0 - alpha;
          
          // Any input ends the wait at once and skips the closing FadeTransition.
          if (game.HasInputThisFrame)
          {
            endedByUser = true;
            break;
          }
          yield return null;
        }

        if (!endedByUser)
          game.Transition = new FadeTransition(true, 0.001);
      }
    }
    protected override void OnFinish()
    {
      // Entered after the fade loop, whether it ended by time or by input.
      Core.Container.ChangeMode(new Credits(Core.Container, true));
    }
  }
}
