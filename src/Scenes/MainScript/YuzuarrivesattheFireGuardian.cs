/*
 * Sets up Yuzu's meeting with the FireGuardian on map "6-8" and plays their talk before the fight.
 * Setup places both at fixed X positions and pacifies the guardian if it is IPacifiable. It then
 * activates the guardian, clears its AI and starts Yuzu's theme. Script yields a single dialogue,
 * and OnFinish enters the current level.
 */
using System.Collections.Generic;
using Franca;
using Franca.Localization;
using RalsaFen.Dialogue;
using RalsaFen.Entities;

namespace RalsaFen.Scenes.MainScript
{
    [SceneProperties(ForceDefaultPlayerSprite = true)]
    public class YuzuarrivesattheFireGuardian : Scene
    {
        public override string MapFile => "6-8";

        public override PlayerType? RequiredPlayer { get; } = PlayerType.Yuzu;

        public override void Setup()
        {
            Entity yuzu = Yuzu.GetEntity();
            // The "!" only silences the null warning. The map must hold an entity named
            // "FireGuardian", or the assignment below meets a null.
            Entity fireGuardian = Character.GetEntity("FireGuardian")!;

            // Fixed X positions put the two five tiles apart. Y is left as the map placed them.
            yuzu.X = 12;
            fireGuardian.X = 17;

            (fireGuardian as IPacifiable)?.Pacify();

            // Activated first, then given a null AI, so the guardian is present but driven by no
            // AI while the talk plays.
            fireGuardian.Activate();
            fireGuardian.SetAI(null);

            // The same theme is used in the other guardian scenes shown.
            PlayMusic(AssetType.MusThemeYuzu);
        }

        /// <summary>
        /// Looks up no entities and moves nothing. The whole script is one sequence told from
        /// Yuzu's side, unmirrored.
        /// </summary>
        public override IEnumerable<ISceneAction> Script()
        {
            // Yuzu: Hello. I’m here to ask for the fire attunement.
            // Fire: Ah, yes. To rescue the girl. Quite the popular one, that Akko.
            // Yuzu: What do you mean?
            // Fire: The other pelteno was just here to collect the key.
            // Yuzu: To stop me from freeing Akko. I know.
            // Fire: No, she wanted to save her.
            // Yuzu: Are you sure?
            // Fire: Do not question me, girl! Are you ready to fight? I grow weary of talking.
            // Yuzu: You bet I am!
            yield return Dialogue(new Sequence1("Yuzu", false));
        }

        /// <summary>
        /// The scene moves no map itself. EnterCurrentLevel decides where play goes next.
        /// </summary>
        protected override void OnFinish() => EnterCurrentLevel();

        /// <summary>
        /// Any change to this ordering label should leave it distinct from the other scenes'
        /// labels.
        /// </summary>
        [LocalizableClassOrderAttribute("RalsaFen.Scenes.MainScript Scene 044, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            /// <summary>
            /// The speaker is tagged "Fire", not "FireGuardian", and FillLines uses the same "Fire"
            /// name.
            /// </summary>
            [LocMetadata("Character", "Yuzu"), Localizable(false)]
            public static string LineID1 = "Hello. I’m here to ask for the fire attunement.";
            [LocMetadata("Character", "Fire"), Localizable(false)]
            public static string LineID2 = "Ah, yes. To rescue the girl. Quite the popular one, that Akko.";
            [LocMetadata("Character", "Yuzu"), Localizable(false)]
            public static string LineID3 = "What do you mean?";
            [LocMetadata("Character", "Fire"), Localizable(false)]
            public static string LineID4 = "The other pelteno was just here to collect the key.";
            [LocMetadata("Character", "Yuzu"), Localizable(false)]
            public static string LineID5 = "To stop me from freeing Akko. I know.";
            [LocMetadata("Character", "Fire"), Localizable(false)]
            public static string LineID6 = "No, she wanted to save her.";
            [LocMetadata("Character", "Yuzu"), Localizable(false)]
            public static string LineID7 = "Are you sure?";
            [LocMetadata("Character", "Fire"), Localizable(false)]
            public static string LineID8 = "Do not question me, girl! Are you ready to fight? I grow weary of talking.";
            [LocMetadata("Character", "Yuzu"), Localizable(false)]
            public static string LineID9 = "You bet I am!";
            /// <summary>
            /// Passes the point-of-view character and the mirroring flag to the base sequence.
            /// </summary>
            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }
            /// <summary>
            /// The nine lines alternate Yuzu and Fire, beginning and ending with Yuzu. Each voice
            /// key spells out this class path and the field name.
            /// </summary>
            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new(LineID1, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzuarrivesattheFireGuardian+Sequence1.LineID1")));
                lines.Add(new(LineID2, "Fire", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzuarrivesattheFireGuardian+Sequence1.LineID2")));
                lines.Add(new(LineID3, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzuarrivesattheFireGuardian+Sequence1.LineID3")));
                lines.Add(new(LineID4, "Fire", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzuarrivesattheFireGuardian+Sequence1.LineID4")));
                lines.Add(new(LineID5, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzuarrivesattheFireGuardian+Sequence1.LineID5")));
                lines.Add(new(LineID6, "Fire", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzuarrivesattheFireGuardian+Sequence1.LineID6")));
                lines.Add(new(LineID7, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzuarrivesattheFireGuardian+Sequence1.LineID7")));
                lines.Add(new(LineID8, "Fire", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzuarrivesattheFireGuardian+Sequence1.LineID8")));
                lines.Add(new(LineID9, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzuarrivesattheFireGuardian+Sequence1.LineID9")));
            }
        }
    }
}
