/*
 * Plays a short scene on the "elemental-prison" map that requires Kiri as the player. Setup
 * fetches the characters, centers the camera between Yuzu and Akko, sets the prison's first orb to
 * Unpowered and the other four to None, and starts Akko's theme. Script runs Kiri right to x 33.5,
 * then plays the nested Sequence1 dialogue from Kiri's point of view. That dialogue's twelve lines
 * and voice files come from its static fields through FillLines. OnFinish hands control on by
 * finishing an AdvanceToPortalRealm built with the water index.
 */
using System.Collections.Generic;
using RalsaFen.Entities;
using RalsaFen.Dialogue;
using Franca.Localization;
using RalsaFen.Maps;
using RalsaFen.Sprites;
using Franca;

namespace RalsaFen.Scenes.MainScript
{
    /// <summary>
    /// Scene 054: Kiri talks with Akko after defeats the Water World.
    /// - Kiri with the second elemental key again.
    /// - Then the music changes to theme Akko song. 
    /// - Then people starts dialog here about the Kiri's and Akko's second conversation.
    /// </summary>
    [SceneProperties(ForceDefaultPlayerSprite = true)]
    public class KiritalkswithAkkoaftershedefeatstheWaterWorld : Scene
    {
        /// <summary>
        /// Same map as scene 046; Setup sets up its orbs through ElementalPrison.Initialize.
        /// </summary>
        public override string? MapFile => "elemental-prison";

        /// <summary>
        /// Restricts the scene to Kiri as player, which matches Script moving Kiri's entity and
        /// using Kiri as the dialogue's point of view.
        /// </summary>
        public override PlayerType? RequiredPlayer => PlayerType.Kiri;

        /// <summary>
        /// The order key gives the scene and sequence number for localization; the nested class
        /// name Sequence1 is also part of every voice-over key built in FillLines.
        /// </summary>
        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 054, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            /// <summary>
            /// Each LineIDn field is the text of the nth entry added in FillLines, and its
            /// Character metadata names the same speaker passed there: Kiri on odd numbers and Akko
            /// on even ones.
            /// </summary>
            [LocMetadata("Character", "Kiri")]
            [Localizable(false)]
            public static string LineID1 = "I have the second elemental key, Akko.";
            [LocMetadata("Character", "Akko")]
            [Localizable(false)]
            public static string LineID2 = "That’s wonderful! Were you nice to the Water Guardian?";
            [LocMetadata("Character", "Kiri")]
            [Localizable(false)]
            public static string LineID3 = "Nice-er.";
            [LocMetadata("Character", "Akko")]
            [Localizable(false)]
            public static string LineID4 = "Well that’s a start, I guess. I really appreciate all your efforts helping me, Kiri.";
            [LocMetadata("Character", "Kiri")]
            [Localizable(false)]
            public static string LineID5 = "I'm not doing it just for you. I have to clear my name!";
            [LocMetadata("Character", "Akko")]
            [Localizable(false)]
            public static string LineID6 = "Maybe, but I think you’d help me anyhow, so don’t sell yourself short.";
            [LocMetadata("Character", "Kiri")]
            [Localizable(false)]
            public static string LineID7 = "I guess so.";
            [LocMetadata("Character", "Akko")]
            [Localizable(false)]
            public static string LineID8 = "Exactly! You’re a better person than you give yourself credit for, Kiri.";
            [LocMetadata("Character", "Kiri")]
            [Localizable(false)]
            public static string LineID9 = "If you say so…";
            [LocMetadata("Character", "Akko")]
            [Localizable(false)]
            public static string LineID10 = "I do, and before you go, we should have lunch together.";
            [LocMetadata("Character", "Kiri")]
            [Localizable(false)]
            public static string LineID11 = "I guess I am hungry. I don’t know how to even give you food in there, though.";
            [LocMetadata("Character", "Akko")]
            [Localizable(false)]
            public static string LineID12 = "Oh, right! You just…";



            /// <summary>
            /// povChar names the character whose point of view the dialogue uses; Script passes
            /// "Kiri" and leaves povMirrored false.
            /// </summary>
            public Sequence1(string povChar, bool povMirrored = false)
                : base(povChar, povMirrored)
            {
            }

            protected override void FillLines(List<DialogInfo> lines)
            {
                // The voice-over key is built from the namespace, outer class, a "+", the nested
                // class and the field name, e.g.
                // "RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheWaterWorld+Sequence1.LineID1".
                // Renaming any of these changes the key that is looked up.
                lines.Add(new DialogInfo(LineID1, "Kiri", Assets.VO.GetFile(nameof(RalsaFen)+"."+nameof(Scenes)+"."+nameof(MainScript)+"."+nameof(KiritalkswithAkkoaftershedefeatstheWaterWorld)+"+"+nameof(Sequence1)+"."+nameof(LineID1))));
                // Entries are added in field order, so the order of these calls is the order of
                // the conversation; a field not added here is not part of this sequence.
                lines.Add(new DialogInfo(LineID2, "Akko", Assets.VO.GetFile(nameof(RalsaFen)+"."+nameof(Scenes)+"."+nameof(MainScript)+"."+nameof(KiritalkswithAkkoaftershedefeatstheWaterWorld)+"+"+nameof(Sequence1)+"."+nameof(LineID2))));
                lines.Add(new DialogInfo(LineID3, "Kiri", Assets.VO.GetFile(nameof(RalsaFen)+"."+nameof(Scenes)+"."+nameof(MainScript)+"."+nameof(KiritalkswithAkkoaftershedefeatstheWaterWorld)+"+"+nameof(Sequence1)+"."+nameof(LineID3))));
                lines.Add(new DialogInfo(LineID4, "Akko", Assets.VO.GetFile(nameof(RalsaFen)+"."+nameof(Scenes)+"."+nameof(MainScript)+"."+nameof(KiritalkswithAkkoaftershedefeatstheWaterWorld)+"+"+nameof(Sequence1)+"."+nameof(LineID4))));
                lines.Add(new DialogInfo(LineID5, "Kiri", Assets.VO.GetFile(nameof(RalsaFen)+"."+nameof(Scenes)+"."+nameof(MainScript)+"."+nameof(KiritalkswithAkkoaftershedefeatstheWaterWorld)+"+"+nameof(Sequence1)+"."+nameof(LineID5))));
                lines.Add(new DialogInfo(LineID6, "Akko", Assets.VO.GetFile(nameof(RalsaFen)+"."+nameof(Scenes)+"."+nameof(MainScript)+"."+nameof(KiritalkswithAkkoaftershedefeatstheWaterWorld)+"+"+nameof(Sequence1)+"."+nameof(LineID6))));
                lines.Add(new DialogInfo(LineID7, "Kiri", Assets.VO.GetFile(nameof(RalsaFen)+"."+nameof(Scenes)+"."+nameof(MainScript)+"."+nameof(KiritalkswithAkkoaftershedefeatstheWaterWorld)+"+"+nameof(Sequence1)+"."+nameof(LineID7))));
                lines.Add(new DialogInfo(LineID8, "Akko", Assets.VO.GetFile(nameof(RalsaFen)+"."+nameof(Scenes)+"."+nameof(MainScript)+"."+nameof(KiritalkswithAkkoaftershedefeatstheWaterWorld)+"+"+nameof(Sequence1)+"."+nameof(LineID8))));
                lines.Add(new DialogInfo(LineID9, "Kiri", Assets.VO.GetFile(nameof(RalsaFen)+"."+nameof(Scenes)+"."+nameof(MainScript)+"."+nameof(KiritalkswithAkkoaftershedefeatstheWaterWorld)+"+"+nameof(Sequence1)+"."+nameof(LineID9))));
                lines.Add(new DialogInfo(LineID10, "Akko", Assets.VO.GetFile(nameof(RalsaFen)+"."+nameof(Scenes)+"."+nameof(MainScript)+"."+nameof(KiritalkswithAkkoaftershedefeatstheWaterWorld)+"+"+nameof(Sequence1)+"."+nameof(LineID10))));
                lines.Add(new DialogInfo(LineID11, "Kiri", Assets.VO.GetFile(nameof(RalsaFen)+"."+nameof(Scenes)+"."+nameof(MainScript)+"."+nameof(KiritalkswithAkkoaftershedefeatstheWaterWorld)+"+"+nameof(Sequence1)+"."+nameof(LineID11))));
                lines.Add(new DialogInfo(LineID12, "Akko", Assets.VO.GetFile(nameof(RalsaFen)+"."+nameof(Scenes)+"."+nameof(MainScript)+"."+nameof(KiritalkswithAkkoaftershedefeatstheWaterWorld)+"+"+nameof(Sequence1)+"."+nameof(LineID12))));
            }
        }

        public override void Setup()
        {
            var akko = Akko.GetEntity();
            Kiri.GetEntity();
            var yuzu = Yuzu.GetEntity();
            // The camera targets the midpoint of Yuzu and Akko, e.g. Yuzu at x 10 and Akko at x 30
            // centers it at x 20; Kiri's position plays no part.
            CenterCameraOn((yuzu.Position + akko.Position) / 2);
            // Only the first orb starts Unpowered and the other four are None, unlike scene 046
            // where all five start Unpowered; the bool argument is false in both scenes.
            ElementalPrison.Initialize(Map, false, EleOrbState.Unpowered,
                EleOrbState.None, EleOrbState.None, EleOrbState.None,
                EleOrbState.None);

            // Music playing of the scene
            PlayMusic(AssetType.MusThemeAkko, true);
        }

        /// <summary>
        /// Script is an iterator, so the Dialogue action is only created when the runner resumes it
        /// after the move action.
        /// </summary>
        public override IEnumerable<ISceneAction> Script()
        {
            var kiri = Kiri.GetEntity();
            // Moves Kiri to x 33.5 heading right at 1.35; the callback calls Run on the moved
            // entity so the move plays with Kiri running.
            yield return MoveEntityTo(kiri, 33.5, Direction.Right, 1.35,e => {
                e.Run();
            });

            // These parts denotes the both Akko and Kiri's second dialog conversation.
            yield return Dialogue(new Sequence1("Kiri"));
        }

        /// <summary>
        /// The new AdvanceToPortalRealm is finished at once and not kept; WaterIndex selects the
        /// portal realm entry that follows this scene.
        /// </summary>
        protected override void OnFinish()
        {
            new AdvanceToPortalRealm(AdvanceToPortalRealm.WaterIndex).Finish();
        }
    }
}
