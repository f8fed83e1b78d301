/*
 * Plays the winter scene in which Kiri meets Yuzu and runs off, in two variants chosen by the
 * active player. Setup and Script each read Core.GetActivePlayer. As Kiri, a mirrored monologue
 * and a walk toward Yuzu come first, and a second monologue closes the scene. As Yuzu, the camera
 * is locked and Yuzu answers Kiri's departure. The shared Sequence2 dialogue and Kiri's run to the
 * right sit between the two variants, and OnFinish branches on the same player to choose the next
 * scene.
 */
namespace RalsaFen.Scenes.MainScript
{
    using System;
    using System.Collections.Generic;

    using Franca.Localization;

    using RalsaFen;
    using RalsaFen.Dialogue;
    using RalsaFen.Sprites;

    [SceneProperties(ForceDefaultPlayerSprite = true)]
    public class CutsceneKiriCantExpressHerFeelings : Scene
    {
        public override string MapFile => "cutscene-kiri-winter";

        /// <summary>
        /// Either of the two characters can play this scene, unlike the single RequiredPlayer used
        /// by the Akko cutscenes.
        /// </summary>
        public override IEnumerable<PlayerType> PossiblePlayers
        {
            get
            {
                yield return PlayerType.Yuzu;
                yield return PlayerType.Kiri;
            }
        }

        public override void Setup()
        {
            var yuzu = Yuzu.GetEntity();
            var kiri = Kiri.GetEntity();

            // Kiri is moved only when she is not the player: same row, 4 units to Yuzu's right, so
            // Yuzu at X 10 puts Kiri at X 14. As the player, Kiri keeps her own position and walks
            // over during Script instead.
            if (Core.GetActivePlayer() != PlayerType.Kiri)
            {
                kiri.X = yuzu.X + 4;
                kiri.Y = yuzu.Y;
            }

            // Music is started only for a Kiri player; for any other player, Setup starts no music
            // of its own.
            if (Core.GetActivePlayer() == PlayerType.Kiri)
            {
                PlayMusic(AssetType.MusThemeYuzu);
            }
        }

        public override IEnumerable<ISceneAction> Script()
        {
            var yuzu = Yuzu.GetEntity();
            var kiri = Kiri.GetEntity();

            // The player is read once, and every branch below tests this copy, while Setup and
            // OnFinish each ask Core again.
            var player = Core.GetActivePlayer();

            // Kiri's opening is her mirrored monologue, then a walk to 9 units right of Yuzu,
            // ending facing left; with Yuzu at X 10 the target is X 19.
            if (player == PlayerType.Kiri)
            {
                yield return Dialogue(new Sequence1("Kiri", povMirrored: true));

                yield return MoveEntityTo(kiri, yuzu.X + 9, Direction.Left, 1.35);
            }

            // The camera is locked only for a Yuzu player, before the shared dialogue and Kiri's
            // run.
            if (player == PlayerType.Yuzu)
            {
                LockCamera();
            }

            // Played for every player, always from Yuzu's point of view and unmirrored, even when
            // Kiri is the player.
            yield return Dialogue(new Sequence2("Yuzu"));

            // Kiri runs to the fixed X 31 facing right, and the lambda calls Run on the moving
            // entity. A player other than Yuzu or Kiri would get only this run and the dialogue
            // above.
            yield return MoveEntityTo(kiri, 31, Direction.Right, 1.35, e => e.Run());

            // Yuzu's reply to Kiri leaving, given only to a Yuzu player.
            if (player == PlayerType.Yuzu)
            {
                yield return Dialogue(new Sequence3("Yuzu"));
            }

            if (player == PlayerType.Kiri)
            {
                // As Kiri, the emote is started without yielding, and the pause of 1 lets it play
                // before the closing monologue.
                kiri.Emote(new EmoteAnim(1, TimeSpan.FromSeconds(-1), 1.55, false, false));
                yield return Pause(1);
                
                yield return Dialogue(new Sequence4("Kiri", povMirrored: true));
            }
        }

        protected override void OnFinish()
        {
            // Uses the same player test as Script: Yuzu goes on to CutsceneAkkoFlirtsWithYuzu on
            // the Akko shop map, and any other player, Kiri included, returns to the overworld.
            if (Core.GetActivePlayer() == PlayerType.Yuzu)
            {
                ChangeScene(Assets.Get<Maps.Map>(AssetType.MapAkkoShop), new CutsceneAkkoFlirtsWithYuzu());
            }
            else
            {
                ExitToOverworld();
            }
        }

        /// <summary>
        /// Sequence1 and Sequence4 are Kiri-only monologues and Sequence3 is Yuzu-only, while
        /// Sequence2 is the dialogue every player hears. All follow the same pattern: static text
        /// fields carrying speaker metadata, and a FillLines that adds them in order with their VO
        /// keys.
        /// </summary>
        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 018, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            [Localizable(false, null)]
            [LocMetadata("Character", "Kiri", true)]
            public static string LineID1 = "This is it Kiri. You just need to tell Yuzu how you feel, before that human witch steals her away.";

            [Localizable(false, null)]
            [LocMetadata("Character", "Kiri", true)]
            public static string LineID2 = "You can do this! Just open your mouth and say the words.";

            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored)
            {
            }

            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneKiriCantExpressHerFeelings+Sequence1.LineID1")));
                lines.Add(new DialogInfo(LineID2, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneKiriCantExpressHerFeelings+Sequence1.LineID2")));
            }
        }

        /// <summary>
        /// Nine lines alternating between Kiri and Yuzu, starting and ending with Kiri.
        /// </summary>
        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 018, Sequence 02")]
        public class Sequence2 : DialogSequence
        {
            [Localizable(false, null)]
            [LocMetadata("Character", "Kiri", true)]
            public static string LineID1 = "Hey Yuzu!";

            [Localizable(false, null)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID2 = "Hey Kiri!";

            [Localizable(false, null)]
            [LocMetadata("Character", "Kiri", true)]
            public static string LineID3 = "I heard you went on a dangerous mission, and I was worried about you.";

            [Localizable(false, null)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID4 = "It went fine. You and Akko worry too much.";

            [Localizable(false, null)]
            [LocMetadata("Character", "Kiri", true)]
            public static string LineID5 = "Akko, that healer girl?";

            [Localizable(false, null)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID6 = "She's not just a healer, she’s also a powerful mage.";

            [Localizable(false, null)]
            [LocMetadata("Character", "Kiri", true)]
            public static string LineID7 = "If you say so…";

            [Localizable(false, null)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID8 = "Yeah. She’s great and she’s always helping me, too. I’m actually on my way to bring her some flowers.";

            [Localizable(false, null)]
            [LocMetadata("Character", "Kiri", true)]
            public static string LineID9 = "Oh. I... I should just go.";

            public Sequence2(string povChar, bool povMirrored = false) : base(povChar, povMirrored)
            {
            }

            protected override void FillLines(List<DialogInfo> lines)
            {
                // Keys follow the CLR nested-type name, as in
                // RalsaFen.Scenes.MainScript.CutsceneKiriCantExpressHerFeelings+Sequence2.LineID1,
                // so each string has to change if the class or the field is renamed.
                lines.Add(new DialogInfo(LineID1, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneKiriCantExpressHerFeelings+Sequence2.LineID1")));
                lines.Add(new DialogInfo(LineID2, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneKiriCantExpressHerFeelings+Sequence2.LineID2")));
                lines.Add(new DialogInfo(LineID3, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneKiriCantExpressHerFeelings+Sequence2.LineID3")));
                lines.Add(new DialogInfo(LineID4, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneKiriCantExpressHerFeelings+Sequence2.LineID4")));
                lines.Add(new DialogInfo(LineID5, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneKiriCantExpressHerFeelings+Sequence2.LineID5")));
                lines.Add(new DialogInfo(LineID6, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneKiriCantExpressHerFeelings+Sequence2.LineID6")));
                lines.Add(new DialogInfo(LineID7, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneKiriCantExpressHerFeelings+Sequence2.LineID7")));
                lines.Add(new DialogInfo(LineID8, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneKiriCantExpressHerFeelings+Sequence2.LineID8")));
                lines.Add(new DialogInfo(LineID9, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneKiriCantExpressHerFeelings+Sequence2.LineID9")));
            }
        }

        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 018, Sequence 03")]
        public class Sequence3 : DialogSequence
        {
            [Localizable(false, null)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID1 = "Oh, I was hoping that we could hang out a little longer…";

            public Sequence3(string povChar, bool povMirrored = false) : base(povChar, povMirrored)
            {
            }

            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneKiriCantExpressHerFeelings+Sequence3.LineID1")));
            }
        }

        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 018, Sequence 04")]
        public class Sequence4 : DialogSequence
        {
            [Localizable(false, null)]
            [LocMetadata("Character", "Kiri", true)]
            public static string LineID1 = "I’m too late! That smooth talking human witch has already seduced Yuzu away!";

            public Sequence4(string povChar, bool povMirrored = false) : base(povChar, povMirrored)
            {
            }

            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneKiriCantExpressHerFeelings+Sequence4.LineID1")));
            }
        }
    }
}
