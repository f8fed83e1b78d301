/*
 * A dialogue-only intermission on the "intermission-water" map, built the same way as the earth
 * intermission. Setup starts the Yuzu theme, Script yields one twelve-line dialogue, and OnFinish
 * builds AdvanceToPortalRealm with 101 and calls Finish on it. The dialogue alternates strictly
 * between "Yuzu" and "Yumi", with Yuzu taking the odd lines and Yumi the even ones.
 */
using System.Collections.Generic;
using System.Linq;
using Franca.Localization;
using RalsaFen.Dialogue;

namespace RalsaFen.Scenes.MainScript
{
    [SceneProperties(ForceDefaultPlayerSprite = true)]
    public class YuzutalkstohermomaftertheWaterWorld : Scene
    {
        /// <summary>
        /// This map key differs from the earth intermission's "intermission-earth"; the rest of the
        /// scene setup is the same.
        /// </summary>
        public override string MapFile => "intermission-water";

        public override PlayerType? RequiredPlayer => PlayerType.Yuzu;

        public override void Setup()
        {
            PlayMusic(AssetType.MusThemeYuzu);
        }

        /// <summary>
        /// One dialogue and nothing after it, so the scene finishes when this sequence ends.
        /// </summary>
        public override IEnumerable<ISceneAction> Script()
        {
            yield return Dialogue(new Sequence1("Yuzu"));
        }

        protected override void OnFinish()
        {
            // Differs from the earth intermission only in the argument: 101 here, 100 there.
            new AdvanceToPortalRealm(101).Finish();
        }

        /// <summary>
        /// Localization order label: scene 035, sequence 01, the only sequence in this scene.
        /// </summary>
        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 035, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            [Localizable(false, null)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID1 = "Hey Mom!";

            [Localizable(false, null)]
            [LocMetadata("Character", "Yumi", true)]
            public static string LineID2 = "Hello, Sweetie. Have you gotten your water attunement yet?";

            [Localizable(false, null)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID3 = "Yeah, I did.";

            [Localizable(false, null)]
            [LocMetadata("Character", "Yumi", true)]
            public static string LineID4 = "You must be feeling great then!";

            [Localizable(false, null)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID5 = "Kind of, but I’m still really worried about Akko because she's trapped in the Elemental Prison.";

            [Localizable(false, null)]
            [LocMetadata("Character", "Yumi", true)]
            public static string LineID6 = "She’ll be fine. Are you excited about what happens after you rescue her?";

            [Localizable(false, null)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID7 = "After I rescue her?";

            [Localizable(false, null)]
            [LocMetadata("Character", "Yumi", true)]
            public static string LineID8 = "Uh-huh. Rescuing her from captivity is very romantic, after all. It’s when your father and I had our first kiss.";

            [Localizable(false, null)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID9 = "Oh. I didn't think of that.";

            [Localizable(false, null)]
            [LocMetadata("Character", "Yumi", true)]
            public static string LineID10 = "Oh yes! By the time you save Akko, she’ll no doubt be head over heels for you.";

            [Localizable(false, null)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID11 = "Oh. I need to go. Love you, Mom.";

            [Localizable(false, null)]
            [LocMetadata("Character", "Yumi", true)]
            public static string LineID12 = "Love you too, Sweetie. Have fun!";

            /// <summary>
            /// Script always builds this with "Yuzu" and the default povMirrored of false.
            /// </summary>
            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }
            /// <summary>
            /// Twelve entries in field order, alternating speaker tags starting with "Yuzu". Each
            /// key has the form "...YuzutalkstohermomaftertheWaterWorld+Sequence1.LineIDn", so
            /// renaming a field or class changes its voice-over lookup.
            /// </summary>
            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstohermomaftertheWaterWorld+Sequence1.LineID1")));
                lines.Add(new DialogInfo(LineID2, "Yumi", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstohermomaftertheWaterWorld+Sequence1.LineID2")));
                lines.Add(new DialogInfo(LineID3, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstohermomaftertheWaterWorld+Sequence1.LineID3")));
                lines.Add(new DialogInfo(LineID4, "Yumi", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstohermomaftertheWaterWorld+Sequence1.LineID4")));
                lines.Add(new DialogInfo(LineID5, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstohermomaftertheWaterWorld+Sequence1.LineID5")));
                lines.Add(new DialogInfo(LineID6, "Yumi", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstohermomaftertheWaterWorld+Sequence1.LineID6")));
                lines.Add(new DialogInfo(LineID7, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstohermomaftertheWaterWorld+Sequence1.LineID7")));
                lines.Add(new DialogInfo(LineID8, "Yumi", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstohermomaftertheWaterWorld+Sequence1.LineID8")));
                lines.Add(new DialogInfo(LineID9, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstohermomaftertheWaterWorld+Sequence1.LineID9")));
                lines.Add(new DialogInfo(LineID10, "Yumi", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstohermomaftertheWaterWorld+Sequence1.LineID10")));
                lines.Add(new DialogInfo(LineID11, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstohermomaftertheWaterWorld+Sequence1.LineID11")));
                // The last entry, spoken by Yumi, ends the dialogue.
                lines.Add(new DialogInfo(LineID12, "Yumi", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstohermomaftertheWaterWorld+Sequence1.LineID12")));
            }
        }
    }

} 
