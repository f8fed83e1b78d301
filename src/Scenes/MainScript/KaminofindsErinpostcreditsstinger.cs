/*
 * Plays a scene on the erin-stinger map that requires the Yuzu player type; the player's entity
 * gets the Kamino sprite and talks with Erin, who then walks away to the left. Script moves Kamino
 * next to Erin, centers the camera and plays three dialog sequences, with Erin walking during and
 * after the second, then ends after pauses and two flips. OnFinish then clears level 105, unlocks
 * an achievement, adds a flag, clears the dialog tick hook and switches to the act screen.
 */
using System;
using System.Collections.Generic;
using RalsaFen.Dialogue;
using RalsaFen.Entities;
using RalsaFen.Sprites;
using Franca.Localization;

namespace RalsaFen.Scenes.MainScript
{
    public class KaminofindsErinpostcreditsstinger : Scene
    {
        public override string MapFile
        {
            get { return "erin-stinger"; }
        }

        public override PlayerType? RequiredPlayer
        {
            get { return PlayerType.Yuzu; }
        }

        public override void Setup()
        {
            // Setup and Script look up both entities separately, so a change to these lookups must
            // be repeated in Script.
            var kamino = Yuzu.GetEntity();
            var erin = Erin.GetEntity();
            // When no Yuzu entity is found, this falls back to the player nearest the origin, with
            // no distance limit.
            if (kamino == null) kamino = Map.GetNearestPlayer(0, 0, double.MaxValue);
            kamino.SetSprite(Assets.Get<ISprite>(AssetType.KaminoSprite));
            erin.Activate();
        }

        public override IEnumerable<ISceneAction> Script()
        {
            var kamino = Yuzu.GetEntity();
            var erin = Erin.GetEntity();
            if (kamino == null) kamino = Map.GetNearestPlayer(0, 0, double.MaxValue);
            // The target X is Erin's X plus 7.5, with Kamino facing left.
            yield return MoveEntityTo(kamino, erin.X + 7.5, Direction.Left, 1.15);
            // The camera goes to the midpoint of the two positions: with Kamino at X 10 and Erin
            // at X 2.5, it aims at X 6.25.
            yield return MoveCamera((kamino.Position + erin.Position)/2);
            yield return Dialogue(new Sequence1("Kamino", true));

            // Erin walks left for 1.5 s of game time. Elapsed time is added after each frame's
            // yield, so with frames near 1/60 s the loop runs about 90 times.
            var moveLeftTime = TimeSpan.Zero;
            var moveLeftDuration = TimeSpan.FromSeconds(1.5);
            // This keeps the base scalar and sets the second component to 0.65 for the walk.
            erin.SpeedScalar = new SpeedScalar(erin.SpeedScalar.BaseScalar, 0.65);
            while (moveLeftTime < moveLeftDuration)
            {
                erin.Move(InputDirection.Left);
                yield return null;
                moveLeftTime += Time.GameElapsed;
            }
            
            // While Sequence2 is on screen, the tick callback keeps moving Erin left on each tick;
            // the returned object is disposed when the iterator leaves the using block.
            using (var box = Core.DialogManager.SetOnTick(() => erin.Move(InputDirection.Left)))
            {
                yield return Dialogue(new Sequence2("Kamino", true));
            }

            // Erin then walks one Move per frame until her X is at most 0.75; if she is already
            // there, the loop is skipped.
            while (erin.X > 0.75)
            {
                erin.Move(InputDirection.Left);
                yield return null;
            }
            
            // The pauses total 3 (1, 0.5, 0.5 and 1), and Flip is called twice, so Kamino turns
            // and turns back before the last line.
            yield return Pause(1);
            kamino.Flip();
            yield return Pause(0.5);
            kamino.Flip();
            yield return Pause(0.5);
            yield return Pause(1);

            yield return Dialogue(new Sequence3("Kamino", true));
        }

        protected override void OnFinish()
        {
            // The level clear, achievement and flag are recorded before the mode change below.
            Core.GameState.CurrentOverworld.ClearLevel(105);
            Core.Achievements.Unlock(Achievement.GetAchievement("ACT2_CLEAR"));
            Core.GameState.Flags.Add("bonus realm now available");
            // Clearing OnTick drops any tick callback still set, so nothing keeps moving Erin once
            // the scene ends.
            Core.DialogManager.OnTick = null;
            Core.Container.ChangeMode(new ActScreen(Core.Container, null, ActScreen.FinText)
            {
                ExitToOverworld = true
            });
        }

        /// <summary>
        /// The lines alternate between speakers, but Script passes Kamino, with mirroring on, as
        /// the point of view for all three sequences.
        /// </summary>
        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 069, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            [Localizable(false)]
            [LocMetadata("Character", "Kamino", true)]
            public static string LineID1 = "Erin, just the woman I needed in this challenging time.";

            [Localizable(false)]
            [LocMetadata("Character", "Kamino", true)]
            public static string LineID2 = "With your aid, I’m certain that we can reverse this little setback.";

            [Localizable(false)]
            [LocMetadata("Character", "Erin", true)]
            public static string LineID3 = "Your scheme to usurp Kiri’s position as the heir backfired and now it’s your reputation that’s ruined, Kamino.";

            [Localizable(false)]
            [LocMetadata("Character", "Kamino", true)]
            public static string LineID4 = "That is why your aid is so essential! You understand the importance of my grand destiny!";

            [Localizable(false)]
            [LocMetadata("Character", "Erin", true)]
            public static string LineID5 = "No. What I understand is that I’m finally free of my obligations to you and your twisted plans. Goodbye!";

            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored) {}

            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, @"Kamino", Assets.VO.GetFile(@"RalsaFen.Scenes.MainScript.KaminofindsErinpostcreditsstinger+Sequence1.LineID1")));
                lines.Add(new DialogInfo(LineID2, @"Kamino", Assets.VO.GetFile(@"RalsaFen.Scenes.MainScript.KaminofindsErinpostcreditsstinger+Sequence1.LineID2")));
                lines.Add(new DialogInfo(LineID3, @"Erin", Assets.VO.GetFile(@"RalsaFen.Scenes.MainScript.KaminofindsErinpostcreditsstinger+Sequence1.LineID3")));
                lines.Add(new DialogInfo(LineID4, @"Kamino", Assets.VO.GetFile(@"RalsaFen.Scenes.MainScript.KaminofindsErinpostcreditsstinger+Sequence1.LineID4")));
                lines.Add(new DialogInfo(LineID5, @"Erin", Assets.VO.GetFile(@"RalsaFen.Scenes.MainScript.KaminofindsErinpostcreditsstinger+Sequence1.LineID5")));
            }
        }

        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 069, Sequence 02")]
        public class Sequence2 : DialogSequence
        {
            [Localizable(false)]
            [LocMetadata("Character", "Kamino", true)]
            public static string LineID1 = "Get back here right now! I made you and I can ruin you!";

            public Sequence2(string povChar, bool povMirrored = false) : base(povChar, povMirrored) {}

            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, @"Kamino", Assets.VO.GetFile(@"RalsaFen.Scenes.MainScript.KaminofindsErinpostcreditsstinger+Sequence2.LineID1")));
            }
        }

        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 069, Sequence 03")]
        public class Sequence3 : DialogSequence
        {
            [Localizable(false)]
            [LocMetadata("Character", "Kamino", true)]
            public static string LineID1 = "This makes no sense! How can this happen? The hero always wins!";

            public Sequence3(string povChar, bool povMirrored = false) : base(povChar, povMirrored) {}

            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, @"Kamino", Assets.VO.GetFile(@"RalsaFen.Scenes.MainScript.KaminofindsErinpostcreditsstinger+Sequence3.LineID1")));
            }
        }
    }
}
