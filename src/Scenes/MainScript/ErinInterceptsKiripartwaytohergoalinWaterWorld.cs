/*
 * Stages Erin's interception of Kiri in the water world on the "erin-water" map, then returns the
 * player to the level. Setup puts Kiri at X 14 and Erin at X 18, pacifies Erin, hides Kiri's
 * minion when the player entity is a Kiri, and starts the Kiri theme on loop. Script yields the
 * Sequence1 dialogue, and OnFinish calls EnterCurrentLevel. The structure matches the air, fire
 * and ice interception scenes, apart from the map, the localization label and the lines.
 */
using System.Collections.Generic;
using Franca.Localization;
using RalsaFen.Dialogue;
using RalsaFen.Entities;

namespace RalsaFen.Scenes.MainScript
{
    /// <summary>
    /// Dialogue with Erin when Kiri has gone far into the water world level
    /// </summary>
    [SceneProperties(ForceDefaultPlayerSprite = true)]
    public class ErinInterceptsKiripartwaytohergoalinWaterWorld : Scene
    {
        public override string MapFile => "erin-water";
        public override PlayerType? RequiredPlayer => PlayerType.Kiri;

        public override void Setup()
        {
            Entity player = Kiri.GetEntity();
            RalsaFen.Entities.Erin erin = Erin.GetEntity() as RalsaFen.Entities.Erin;
            // Only the X coordinates are set, so each character keeps whatever Y position it
            // already has.
            player.X = 14;
            erin.X = 18;
            erin.Pacify();
            // The type pattern binds kiri only if the player entity is a Kiri, so the minion is
            // hidden for that type alone and any other entity is left untouched.
            if (player is RalsaFen.Entities.Kiri kiri)
                kiri.Minion.Visible = false;
            PlayMusic(AssetType.MusThemeKiri2, loop: true);
        }

        public override IEnumerable<ISceneAction> Script()
        {
            yield return Dialogue(new Sequence1("Kiri"));
        }
        
        protected override void OnFinish()
        {
            // EnterCurrentLevel runs on finish, sending play into the current level rather than
            // into a different one.
            EnterCurrentLevel();
        }
        
        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 052, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }

            [Localizable(false), LocMetadata("Character", "Kiri", true)]
            public static string LineID1 = "You’re trying to stop me again?";
            [Localizable(false), LocMetadata("Character", "Erin", true)]
            public static string LineID2 = "I have my orders, Kiri.";
            [Localizable(false), LocMetadata("Character", "Kiri", true)]
            public static string LineID3 = "But you have to know that I’m trying to help Akko, not keep her imprisoned!";
            [Localizable(false), LocMetadata("Character", "Erin", true)]
            public static string LineID4 = "What I know or don’t know doesn’t matter, that’s how orders work.";
            [Localizable(false), LocMetadata("Character", "Erin", true)]
            public static string LineID5 = "Now will you come peacefully, or do we have to fight again?";
            [Localizable(false), LocMetadata("Character", "Kiri", true)]
            public static string LineID6 = "I’m not going to surrender just so that you can bring me back to Kamino.";
            [Localizable(false), LocMetadata("Character", "Erin", true)]
            public static string LineID7 = "Then we fight! Prepare to face the power of Rising Strike!";

            /// <summary>
            /// The speakers alternate except for Erin's LineID4 and LineID5, which stay two
            /// entries. The speaker string here and the LocMetadata Character value on each field
            /// are separate copies and should name the same character.
            /// </summary>
            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.ErinInterceptsKiripartwaytohergoalinWaterWorld+Sequence1.LineID1")));
                lines.Add(new DialogInfo(LineID2, "Erin", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.ErinInterceptsKiripartwaytohergoalinWaterWorld+Sequence1.LineID2")));
                lines.Add(new DialogInfo(LineID3, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.ErinInterceptsKiripartwaytohergoalinWaterWorld+Sequence1.LineID3")));
                lines.Add(new DialogInfo(LineID4, "Erin", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.ErinInterceptsKiripartwaytohergoalinWaterWorld+Sequence1.LineID4")));
                lines.Add(new DialogInfo(LineID5, "Erin", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.ErinInterceptsKiripartwaytohergoalinWaterWorld+Sequence1.LineID5")));
                lines.Add(new DialogInfo(LineID6, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.ErinInterceptsKiripartwaytohergoalinWaterWorld+Sequence1.LineID6")));
                lines.Add(new DialogInfo(LineID7, "Erin", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.ErinInterceptsKiripartwaytohergoalinWaterWorld+Sequence1.LineID7")));
            }
        }
    }
}
