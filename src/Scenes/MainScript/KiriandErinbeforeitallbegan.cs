/*
 * Plays a short talk between Kiri, Erin and a Foxling on the "erin-training" map, then moves on to
 * the next cutscene. Setup frames the camera on Kiri and Erin. Script then yields its steps in
 * order: the first dialogue, the Foxling walking up to Kiri, Kiri turning to it for the second
 * dialogue, and Kiri turning back to Erin for the third. Each nested Sequence class holds its
 * lines as static strings and lists them, with speaker and voice file, in FillLines. OnFinish
 * changes to the summer map with a new CutsceneYuzusFirstMessage.
 */
using System.Collections.Generic;
using Franca;
using Franca.Localization;
using RalsaFen.Dialogue;
using RalsaFen.Entities;
using RalsaFen.Maps;

namespace RalsaFen.Scenes.MainScript
{
    [SceneProperties(ForceDefaultPlayerSprite = true)]
    public class KiriandErinbeforeitallbegan : Scene
    {
        public override string MapFile => "erin-training";
        /// <summary>
        /// Marks the scene as needing Kiri as the player type.
        /// </summary>
        public override PlayerType? RequiredPlayer { get; } = PlayerType.Kiri;

        public override void Setup()
        {
            // Looked up again in Script, so the two methods share no entity fields.
            Entity kiri = Kiri.GetEntity();
            Entity erin = Erin.GetEntity();

            // Dividing by 2f keeps a half tile: Kiri at X 10 and Erin at X 15 give 12.5. Y is
            // taken from Kiri alone.
            CenterCameraOn(new((kiri.X + erin.X) / 2f, kiri.Y));
        }

        public override IEnumerable<ISceneAction> Script()
        {
            // Fetched fresh here because Setup keeps nothing; the Foxling is only needed once the
            // script runs.
            Entity kiri = Kiri.GetEntity(), erin = Erin.GetEntity(), foxling = Foxling.GetEntity();

            // Erin: That was a wonderful training session, Kiri. It’s always a pleasure to teach someone with your talents.

            yield return Dialogue(new Sequence1("Kiri", true));

            // The target is always 9 to the right of wherever Kiri stands, so Kiri at X 10 sends
            // the Foxling to X 19. It ends facing left, toward her. The 1.35 argument is passed
            // through as is.
            yield return MoveEntityTo(foxling, kiri.X + 9, Direction.Left, 1.35);

            // Turns Kiri toward the Foxling's new spot before Sequence2, where she answers it.
            kiri.Face(foxling);

            // Foxling: [Excited fox sounds]
            yield return Dialogue(new Sequence2("Kiri", false));

            // Turns Kiri back to Erin for Sequence3, which is addressed to her.
            kiri.Face(erin);

            // Kiri: I’m sorry, but I have to cut this short, Erin. I need to find Yuzu to congratulate her.
            // Erin: Oh. Yeah. Of course.
            yield return Dialogue(new Sequence3("Kiri", true));
        }

        /// <summary>
        /// Gets the summer map through Assets.Get and passes a new CutsceneYuzusFirstMessage with
        /// it to ChangeScene.
        /// </summary>
        protected override void OnFinish() => ChangeScene(Assets.Get<Map>(AssetType.MapKiriSummer), new CutsceneYuzusFirstMessage());

        // Erin: That was a wonderful training session, Kiri. It’s always a pleasure to teach someone with your talents.

        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 001, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            /// <summary>
            /// Each field holds the source text of one line. LocMetadata tags its speaker, and that
            /// tag matches the speaker name given for the same field in FillLines.
            /// </summary>
            [LocMetadata("Character", "Erin"), Localizable(false)]
            public static string LineID1 = "That was a wonderful training session, Kiri. It’s always a pleasure to teach someone with your talents.";
            [LocMetadata("Character", "Kiri"), Localizable(false)]
            public static string LineID2 = "My uncle doesn’t seem to think so.";
            [LocMetadata("Character", "Erin"), Localizable(false)]
            public static string LineID3 = "Lord Kamino doesn’t get to work with you every day, so he doesn’t see you the way that I do.";
            [LocMetadata("Character", "Kiri"), Localizable(false)]
            public static string LineID4 = "If you say so, Erin.";
            [LocMetadata("Character", "Erin"), Localizable(false)]
            public static string LineID5 = "I do! I even got you a little reward for all your hard work.";
            [LocMetadata("Character", "Kiri"), Localizable(false)]
            public static string LineID6 = "You did? Really?";
            [LocMetadata("Character", "Erin"), Localizable(false)]
            public static string LineID7 = "Yes, I brought some of your favorite pastries.";
            [LocMetadata("Character", "Kiri"), Localizable(false)]
            public static string LineID8 = "The fish shaped ones?";
            [LocMetadata("Character", "Erin"), Localizable(false)]
            public static string LineID9 = "Of course! You’ve been making such good progress, that I thought you deserved something nice.";

            /// <summary>
            /// Passes the point-of-view character and the mirroring flag on to the base sequence.
            /// Script gives "Kiri" and true here.
            /// </summary>
            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }
            /// <summary>
            /// Adds one entry per field, in the same order the fields are declared. Each entry
            /// joins the text, the speaker name and a voice file. The file is looked up by a key
            /// spelled out in full: namespace, outer class, "+", nested class and field name. The
            /// keys are plain literals, so renaming the class, a sequence or a field leaves them
            /// unchanged, and they then no longer match the new names.
            /// </summary>
            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new(LineID1, "Erin", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiriandErinbeforeitallbegan+Sequence1.LineID1")));
                lines.Add(new(LineID2, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiriandErinbeforeitallbegan+Sequence1.LineID2")));
                lines.Add(new(LineID3, "Erin", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiriandErinbeforeitallbegan+Sequence1.LineID3")));
                lines.Add(new(LineID4, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiriandErinbeforeitallbegan+Sequence1.LineID4")));
                lines.Add(new(LineID5, "Erin", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiriandErinbeforeitallbegan+Sequence1.LineID5")));
                lines.Add(new(LineID6, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiriandErinbeforeitallbegan+Sequence1.LineID6")));
                lines.Add(new(LineID7, "Erin", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiriandErinbeforeitallbegan+Sequence1.LineID7")));
                lines.Add(new(LineID8, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiriandErinbeforeitallbegan+Sequence1.LineID8")));
                lines.Add(new(LineID9, "Erin", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiriandErinbeforeitallbegan+Sequence1.LineID9")));
            }
        }

        // Foxling: [Excited fox sounds]
        // Kiri: Yuzu finally got her first assignment? That’s wonderful, thank you for letting me know.
        // Kiri: Please make sure that she’s watched at a distance and report back to me if she gets in any trouble.
        // Kiri: Yuzu isn't always as careful as she should be…
        // Foxling: [Affirmative fox sounds]

        [LocalizableClassOrderAttribute("RalsaFen.Scenes.MainScript Scene 001, Sequence 02")]
        public class Sequence2 : DialogSequence
        {
            /// <summary>
            /// The Foxling's lines are bracketed sound descriptions, not words, yet they are listed
            /// and voiced like any other line.
            /// </summary>
            [LocMetadata("Character", "Foxling"), Localizable(false)]
            public static string LineID1 = "[Excited fox sounds]";
            [LocMetadata("Character", "Kiri"), Localizable(false)]
            public static string LineID2 = "Yuzu finally got her first assignment? That’s wonderful, thank you for letting me know.";
            [LocMetadata("Character", "Kiri"), Localizable(false)]
            public static string LineID3 = "Please make sure that she’s watched at a distance and report back to me if she gets in any trouble.";
            [LocMetadata("Character", "Kiri"), Localizable(false)]
            public static string LineID4 = "Yuzu isn't always as careful as she should be…";
            [LocMetadata("Character", "Foxling"),  Localizable(false)]
            public static string LineID5 = "[Affirmative fox sounds]";
            /// <summary>
            /// Script builds this sequence with "Kiri" and false, so unlike the other two it is not
            /// mirrored.
            /// </summary>
            public Sequence2(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }
            protected override void FillLines(List<DialogInfo> lines)
            {
                // This list starts and ends with the Foxling, with Kiri's three lines in between.
                lines.Add(new(LineID1, "Foxling", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiriandErinbeforeitallbegan+Sequence2.LineID1")));
                lines.Add(new(LineID2, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiriandErinbeforeitallbegan+Sequence2.LineID2")));
                lines.Add(new(LineID3, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiriandErinbeforeitallbegan+Sequence2.LineID3")));
                lines.Add(new(LineID4, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiriandErinbeforeitallbegan+Sequence2.LineID4")));
                lines.Add(new(LineID5, "Foxling", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiriandErinbeforeitallbegan+Sequence2.LineID5")));
            }
        }

        // Kiri: I’m sorry, but I have to cut this short, Erin. I need to find Yuzu to congratulate her.
        // Erin: Oh. Yeah. Of course.

        [LocalizableClassOrderAttribute("RalsaFen.Scenes.MainScript Scene 001, Sequence 03")]
        public class Sequence3 : DialogSequence
        {
            /// <summary>
            /// The last sequence of the scene. When it ends, the script is done and OnFinish runs.
            /// </summary>
            [LocMetadata("Character", "Kiri"), Localizable(false)]
            public static string LineID1 = "I’m sorry, but I have to cut this short, Erin. I need to find Yuzu to congratulate her.";
            [LocMetadata("Character", "Erin"), Localizable(false)]
            public static string LineID2 = "Oh. Yeah. Of course.";
            public Sequence3(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }
            protected override void FillLines(List<DialogInfo> lines)
            {
                // Same key pattern as the other sequences, with Sequence3 in place of the nested
                // class name.
                lines.Add(new(LineID1, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiriandErinbeforeitallbegan+Sequence3.LineID1")));
                lines.Add(new(LineID2, "Erin", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiriandErinbeforeitallbegan+Sequence3.LineID2")));
            }
        }
    }
}
