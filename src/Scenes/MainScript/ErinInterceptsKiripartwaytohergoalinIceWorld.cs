/*
 * Plays Erin catching up with Kiri in the ice world on the "erin-ice" map, then puts the player
 * back into the level. Setup places Kiri and Erin, pacifies Erin, hides Kiri's minion if the
 * player entity is a Kiri, and starts the looping Kiri theme. Script yields one dialogue from
 * Sequence1, and OnFinish re-enters the current level. Only the map, the localization label and
 * the lines set this scene apart from the other Erin interception scenes.
 */
using System.Collections.Generic;
using Franca.Localization;
using RalsaFen.Dialogue;
using RalsaFen.Entities;

namespace RalsaFen.Scenes.MainScript
{
    /// <summary>
    /// Dialogue with Erin when Kiri has gone far into the ice world level
    /// </summary>
    [SceneProperties(ForceDefaultPlayerSprite = true)]
    public class ErinInterceptsKiripartwaytohergoalinIceWorld : Scene
    {
        public override string MapFile => "erin-ice";
        /// <summary>
        /// RequiredPlayer is Kiri, which matches Setup fetching the Kiri entity as the player and
        /// the "Kiri" point of view used in Script.
        /// </summary>
        public override PlayerType? RequiredPlayer => PlayerType.Kiri;

        public override void Setup()
        {
            Entity player = Kiri.GetEntity();
            // Erin is fetched through an as cast, so a map without a RalsaFen.Entities.Erin entity
            // leaves erin null, and the X assignment below then throws.
            RalsaFen.Entities.Erin erin = Erin.GetEntity() as RalsaFen.Entities.Erin;
            player.X = 14;
            erin.X = 18;
            erin.Pacify();
            if (player is RalsaFen.Entities.Kiri kiri)
                kiri.Minion.Visible = false;
            PlayMusic(AssetType.MusThemeKiri2, loop: true);
        }

        public override IEnumerable<ISceneAction> Script()
        {
            // The scene's script is a single dialogue action; any extra step would have to be
            // another yield here.
            yield return Dialogue(new Sequence1("Kiri"));
        }
        
        protected override void OnFinish()
        {
            EnterCurrentLevel();
        }
        
        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 055, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }

            [Localizable(false), LocMetadata("Character", "Kiri", true)]
            public static string LineID1 = "You again?";
            [Localizable(false), LocMetadata("Character", "Erin", true)]
            public static string LineID2 = "Of course! All of Kamino’s agents are looking for you, but I’m the only one who knows where to find you.";
            [Localizable(false), LocMetadata("Character", "Erin", true)]
            public static string LineID3 = "I know how you think, Kiri.";
            [Localizable(false), LocMetadata("Character", "Kiri", true)]
            public static string LineID4 = "If you know me, then you know that I didn’t do this!";
            [Localizable(false), LocMetadata("Character", "Erin", true)]
            public static string LineID5 = "It’s more complicated than that.";
            [Localizable(false), LocMetadata("Character", "Kiri", true)]
            public static string LineID6 = "I suppose we’re going to fight… again?";
            [Localizable(false), LocMetadata("Character", "Erin", true)]
            public static string LineID7 = "Yes, and I’ve developed a new technique I call Fullmetal Geta. Prepare yourself!";

            /// <summary>
            /// Seven lines are added in speaking order, with Erin speaking LineID2 and LineID3 back
            /// to back. Each voice-over key is the literal scene and sequence path plus the field
            /// name, so renaming a field means updating its key too.
            /// </summary>
            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.ErinInterceptsKiripartwaytohergoalinIceWorld+Sequence1.LineID1")));
                lines.Add(new DialogInfo(LineID2, "Erin", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.ErinInterceptsKiripartwaytohergoalinIceWorld+Sequence1.LineID2")));
                lines.Add(new DialogInfo(LineID3, "Erin", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.ErinInterceptsKiripartwaytohergoalinIceWorld+Sequence1.LineID3")));
                lines.Add(new DialogInfo(LineID4, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.ErinInterceptsKiripartwaytohergoalinIceWorld+Sequence1.LineID4")));
                lines.Add(new DialogInfo(LineID5, "Erin", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.ErinInterceptsKiripartwaytohergoalinIceWorld+Sequence1.LineID5")));
                lines.Add(new DialogInfo(LineID6, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.ErinInterceptsKiripartwaytohergoalinIceWorld+Sequence1.LineID6")));
                lines.Add(new DialogInfo(LineID7, "Erin", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.ErinInterceptsKiripartwaytohergoalinIceWorld+Sequence1.LineID7")));
            }
        }
    }
}
