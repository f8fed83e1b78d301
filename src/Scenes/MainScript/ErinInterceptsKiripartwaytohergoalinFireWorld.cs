/*
 * Stages Erin's interception of Kiri in the fire world on the "erin-fire" map, then hands control
 * back to the level. Setup positions both characters, pacifies Erin, hides Kiri's minion and
 * starts the looping Kiri theme. Script yields the seven-line Sequence1 dialogue, and OnFinish
 * re-enters the current level. Setup and OnFinish match the other Erin interception scenes line
 * for line; only the map, the localization label and the lines differ.
 */
using System.Collections.Generic;
using Franca.Localization;
using RalsaFen.Dialogue;
using RalsaFen.Entities;

namespace RalsaFen.Scenes.MainScript
{
    /// <summary>
    /// Dialogue with Erin when Kiri has gone far into the fire world level
    /// </summary>
    [SceneProperties(ForceDefaultPlayerSprite = true)]
    public class ErinInterceptsKiripartwaytohergoalinFireWorld : Scene
    {
        public override string MapFile => "erin-fire";
        public override PlayerType? RequiredPlayer => PlayerType.Kiri;

        public override void Setup()
        {
            Entity player = Kiri.GetEntity();
            RalsaFen.Entities.Erin erin = Erin.GetEntity() as RalsaFen.Entities.Erin;
            // Kiri stands at 14 and Erin at 18, four units apart with Kiri on the lower-X side.
            // This is the same spacing the other Erin scenes use.
            player.X = 14;
            erin.X = 18;
            erin.Pacify();
            if (player is RalsaFen.Entities.Kiri kiri)
                kiri.Minion.Visible = false;
            // The music starts in Setup with loop set, so it keeps repeating rather than ending
            // after one play.
            PlayMusic(AssetType.MusThemeKiri2, loop: true);
        }

        public override IEnumerable<ISceneAction> Script()
        {
            yield return Dialogue(new Sequence1("Kiri"));
        }
        
        protected override void OnFinish()
        {
            // The only step on completion is re-entering the current level. No flag is recorded
            // here, unlike in the merchant scene's Setup.
            EnterCurrentLevel();
        }
        
        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 061, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }

            [Localizable(false), LocMetadata("Character", "Kiri", true)]
            public static string LineID1 = "This is your last chance to do the right thing, Erin.";
            [Localizable(false), LocMetadata("Character", "Erin", true)]
            public static string LineID2 = "I am doing the right thing, you just don't understand my position.";
            [Localizable(false), LocMetadata("Character", "Kiri", true)]
            public static string LineID3 = "I do understand. I didn’t at first, but I do now.";
            [Localizable(false), LocMetadata("Character", "Kiri", true)]
            public static string LineID4 = "You just need to stop working for Kamino, then you’ll be free to do the right thing.";
            [Localizable(false), LocMetadata("Character", "Erin", true)]
            public static string LineID5 = "No, Kiri, I can't just stop working for him. It doesn't work that way.";
            [Localizable(false), LocMetadata("Character", "Erin", true)]
            public static string LineID6 = "That's what you never understood, and this time I won't be able to take it easy on you. I’m sorry.";
            [Localizable(false), LocMetadata("Character", "Kiri", true)]
            public static string LineID7 = "I’m sorry, too, Erin.";

            /// <summary>
            /// Lines are added in speaking order. LineID3 and LineID4 are both Kiri's and LineID5
            /// and LineID6 are both Erin's, yet each stays a separate entry with its own voice-over
            /// key built from the scene and sequence names.
            /// </summary>
            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.ErinInterceptsKiripartwaytohergoalinFireWorld+Sequence1.LineID1")));
                lines.Add(new DialogInfo(LineID2, "Erin", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.ErinInterceptsKiripartwaytohergoalinFireWorld+Sequence1.LineID2")));
                lines.Add(new DialogInfo(LineID3, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.ErinInterceptsKiripartwaytohergoalinFireWorld+Sequence1.LineID3")));
                lines.Add(new DialogInfo(LineID4, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.ErinInterceptsKiripartwaytohergoalinFireWorld+Sequence1.LineID4")));
                lines.Add(new DialogInfo(LineID5, "Erin", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.ErinInterceptsKiripartwaytohergoalinFireWorld+Sequence1.LineID5")));
                lines.Add(new DialogInfo(LineID6, "Erin", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.ErinInterceptsKiripartwaytohergoalinFireWorld+Sequence1.LineID6")));
                lines.Add(new DialogInfo(LineID7, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.ErinInterceptsKiripartwaytohergoalinFireWorld+Sequence1.LineID7")));
            }
        }
    }
}
