/*
 * Plays a short cutscene on the "erin-earth" map in which Erin confronts Kiri, with Kiri as the
 * required player. Setup places the two characters, pacifies Erin, hides Kiri's minion and starts
 * Kiri's second theme. Script yields a single dialogue action, and OnFinish hands control back by
 * entering the current level. The nested Sequence1 supplies each line's text, speaker and voice
 * file for that dialogue.
 */
using System.Collections.Generic;
using RalsaFen.Dialogue;
using RalsaFen.Entities;
namespace RalsaFen.Scenes.MainScript
{
    using Localization = Franca.Localization;

    [SceneProperties(ForceDefaultPlayerSprite = true)]
    public class ErinInterceptsKiripartwaytohergoalinEarthWorld : Scene
    {
        public override string MapFile { get { return "erin-earth"; } }
        /// <summary>
        /// Ties the scene to Kiri as the player, but Setup still guards its cast to Kiri with a
        /// null check instead of relying on this.
        /// </summary>
        public override PlayerType? RequiredPlayer { get { return PlayerType.Kiri; } }

        public override void Setup()
        {
            Entity kiri = Kiri.GetEntity();
            Erin erin = Erin.GetEntity() as Erin;
            // Kiri goes to X 14 and Erin to X 18, four units apart; Y is not touched, so each
            // keeps its map height.
            kiri.X = 14;
            erin.X = 18;
            // Erin is pacified here, so during the cutscene she is one of the two speakers rather
            // than an active opponent.
            erin.Pacify();
            // The cast yields null when the player entity is not a Kiri, and then the minion step
            // is skipped instead of throwing.
            Kiri k = kiri as Kiri;
            if (k != null)
                k.Minion.Visible = false;
            PlayMusic(AssetType.MusThemeKiri2);
        }

        public override IEnumerable<ISceneAction> Script()
        {
            // The POV is Kiri, and Script yields nothing after this one dialogue.
            yield return this.Dialogue(new Sequence1("Kiri")); // Scene 048, Sequence 01
        }

        protected override void OnFinish()
        {
            // Enters the current level instead of loading another scene.
            EnterCurrentLevel();
        }


        #region Dialogue Sequences

        #region Scene 048, Sequence 01
        /// <summary>
        /// The order string ties this class to scene 048, sequence 01, the same label noted beside
        /// the Script call that plays it.
        /// </summary>
        [Localization.LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 048, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            /// <summary>
            /// Each LineID field holds the source text, and its Character metadata must name the
            /// same speaker that FillLines passes for that line.
            /// </summary>
            [Localization.Localizable(false), Localization.LocMetadata("Character", "Kiri", true)]
            public static string LineID1 = "Erin? What are you doing here?";
            [Localization.Localizable(false), Localization.LocMetadata("Character", "Erin", true)]
            public static string LineID2 = "Lord Kamino has tasked me with bringing you to justice, Kiri.";
            [Localization.Localizable(false), Localization.LocMetadata("Character", "Kiri", true)]
            public static string LineID3 = "Justice? I didn't do anything wrong!";
            [Localization.Localizable(false), Localization.LocMetadata("Character", "Erin", true)]
            public static string LineID4 = "I have my orders, Kiri. I’m sorry, but this is how things have to be.";
            [Localization.Localizable(false), Localization.LocMetadata("Character", "Erin", true)]
            public static string LineID5 = "Are you going to let me bring you back to face Lord Kamino’s judgment?";
            [Localization.Localizable(false), Localization.LocMetadata("Character", "Kiri", true)]
            public static string LineID6 = "I’m not going to surrender when I’m innocent.";
            [Localization.Localizable(false), Localization.LocMetadata("Character", "Erin", true)]
            public static string LineID7 = "Then we fight. This won’t be like our training sessions.";
            [Localization.Localizable(false), Localization.LocMetadata("Character", "Erin", true)]
            public static string LineID8 = "I'm going to be using a powerful new technique called Blade Dash.";
            [Localization.Localizable(false), Localization.LocMetadata("Character", "Erin", true)]
            public static string LineID9 = "Pay attention Kiri, I wouldn't want you to miss it.";
            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }
            /// <summary>
            /// Lines are added in speaking order, nine in all. Each entry pairs the text field, the
            /// speaker name and a voice file found by a literal key of the form
            /// namespace.Class+Sequence1.LineIDn, so renaming the class or a field does not change
            /// the key and it has to be edited by hand.
            /// </summary>
            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.ErinInterceptsKiripartwaytohergoalinEarthWorld+Sequence1.LineID1")));
                lines.Add(new DialogInfo(LineID2, "Erin", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.ErinInterceptsKiripartwaytohergoalinEarthWorld+Sequence1.LineID2")));
                lines.Add(new DialogInfo(LineID3, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.ErinInterceptsKiripartwaytohergoalinEarthWorld+Sequence1.LineID3")));
                lines.Add(new DialogInfo(LineID4, "Erin", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.ErinInterceptsKiripartwaytohergoalinEarthWorld+Sequence1.LineID4")));
                lines.Add(new DialogInfo(LineID5, "Erin", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.ErinInterceptsKiripartwaytohergoalinEarthWorld+Sequence1.LineID5")));
                lines.Add(new DialogInfo(LineID6, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.ErinInterceptsKiripartwaytohergoalinEarthWorld+Sequence1.LineID6")));
                lines.Add(new DialogInfo(LineID7, "Erin", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.ErinInterceptsKiripartwaytohergoalinEarthWorld+Sequence1.LineID7")));
                lines.Add(new DialogInfo(LineID8, "Erin", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.ErinInterceptsKiripartwaytohergoalinEarthWorld+Sequence1.LineID8")));
                lines.Add(new DialogInfo(LineID9, "Erin", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.ErinInterceptsKiripartwaytohergoalinEarthWorld+Sequence1.LineID9")));
            }
        }
        #endregion

        #endregion

    }
}
