/*
 * Kiri's talk with Akko in the elemental prison, played as three dialogue sequences in turn. Setup
 * centers the camera between Yuzu and Akko, sets the first three of the prison's five orb states
 * to Unpowered and the last two to None, and starts Akko's theme. Script runs Kiri to X 33.5,
 * plays a thirteen-line exchange, has Akko emote, then plays a one-line reply. Next it steps Kiri
 * two units left, pauses, turns her right again and plays the closing four lines. OnFinish hands
 * off through AdvanceToPortalRealm with 103.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using Franca.Localization;
using RalsaFen.Dialogue;
using RalsaFen.Entities;
using RalsaFen.Maps;

namespace RalsaFen.Scenes.MainScript
{
    [SceneProperties(ForceDefaultPlayerSprite = true)]
    public class KiritalkswithAkkoaftershedefeatstheAirWorld : Scene
    {
        public override string MapFile => "elemental-prison";

        public override PlayerType? RequiredPlayer => PlayerType.Kiri;

        public override void Setup()
        {
            Entity akko = Akko.GetEntity();
            Entity kiri = Kiri.GetEntity();
            Entity yuzu = Yuzu.GetEntity();

            // Uses the same midpoint framing as the meeting scene: Yuzu at (28, 8) and Akko at
            // (34, 8) give (31, 8).
            CenterCameraOn((yuzu.Position + akko.Position) / 2);

            // The orb arguments are positional: the first three get Unpowered and the last two get
            // None, where the meeting scene passes None for all five. Swapping positions changes
            // which orbs get which state.
            ElementalPrison.Initialize(Map, false, EleOrbState.Unpowered, EleOrbState.Unpowered, EleOrbState.Unpowered,
                EleOrbState.None, EleOrbState.None);
            
            // Akko's theme plays here, where the meeting scene plays Kiri's.
            PlayMusic(AssetType.MusThemeAkko, true);
        }

        public override IEnumerable<ISceneAction> Script()
        {
            // The entity is fetched once, and later steps read its X when they run, not at this
            // point.
            Entity kiri = Kiri.GetEntity();
            
            // Kiri runs to X 33.5 facing Right, two units past the 31.5 used in the meeting scene.
            yield return MoveEntityTo(kiri, 33.5, Direction.Right, 1.35, e => e.Run());

            // Sequence1 is handed out only after the run-in action returns, with Kiri as the
            // unmirrored point of view.
            yield return Dialogue(new Sequence1("Kiri", false));
            
            // Akko is passed as-is rather than through GetEntity, and 1 and 1.33 go to Emote
            // unchanged. The next dialogue is only handed out after this action returns.
            yield return Emote(Akko, 1, 1.33);

            // The one-line reply follows the emote directly, before Kiri moves.
            yield return Dialogue(new Sequence2("Kiri", false));
            
            // kiri.X is read when the iterator reaches this line, after the run-in. If Kiri
            // stopped at 33.5, she walks to 31.5 facing Left. No speed or run callback is passed,
            // unlike the run-in.
            yield return MoveEntityTo(kiri, kiri.X - 2, Direction.Left);
            // Holds for 1.0 between the step back and the turn.
            yield return Pause(1.0);
            // This is a plain call, not an action. It runs when the iterator resumes after the
            // pause, so Kiri turns right only then, and Sequence3 opens with her already facing
            // Right.
            kiri.Face(Direction.Right);
            yield return Dialogue(new Sequence3("Kiri", false));
        }

        protected override void OnFinish()
        {
            // Advances through a new AdvanceToPortalRealm created with 103 and finished at once.
            // Unlike the other two scenes, there is no achievement unlock or explicit map and
            // scene change here.
            new AdvanceToPortalRealm(103).Finish();
        }
        /// <summary>
        /// Scene 060, Sequence 01: thirteen alternating Kiri and Akko lines, numbered LineID1 to
        /// LineID13.
        /// </summary>
        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 060, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            [Localizable, LocMetadata("Character", "Kiri", character: true)]
            public static string LineID1 = "Four keys down, just one to go!";
            [Localizable, LocMetadata("Character", "Akko", character: true)]
            public static string LineID2 = "You really are my hero, Kiri!";
            [Localizable, LocMetadata("Character", "Kiri", character: true)]
            public static string LineID3 = "I... I’m just fixing things.";
            [Localizable, LocMetadata("Character", "Akko", character: true)]
            public static string LineID4 = "That’s what heroes like you do. You right wrongs.";
            [Localizable, LocMetadata("Character", "Kiri", character: true)]
            public static string LineID5 = "Nobody would call me a hero, Akko. I’m just a screw-up.";
            [Localizable, LocMetadata("Character", "Akko", character: true)]
            public static string LineID6 = "You aren’t a screw-up, Kiri! You’re my handsome hero.";
            [Localizable, LocMetadata("Character", "Kiri", character: true)]
            public static string LineID7 = "You know… Yuzu never says things like that to me.";
            [Localizable, LocMetadata("Character", "Akko", character: true)]
            public static string LineID8 = "Or me. Sometimes I wonder if she even sees us that way.";
            [Localizable, LocMetadata("Character", "Kiri", character: true)]
            public static string LineID9 = "Maybe. Sometimes, talking to you I think…";
            [Localizable, LocMetadata("Character", "Akko", character: true)]
            public static string LineID10 = "You think what?";
            [Localizable, LocMetadata("Character", "Kiri", character: true)]
            public static string LineID11 = "I think about how right talking to you feels, and how easy it is.";
            [Localizable, LocMetadata("Character", "Akko", character: true)]
            public static string LineID12 = "Me, too. I really like Yuzu, but it’s so hard with her. Getting her to go to the dance was like bathing a cat!";
            [Localizable, LocMetadata("Character", "Kiri", character: true)]
            public static string LineID13 = "Or getting between her and food!";

            /// <summary>
            /// Forwards the point-of-view name and mirror flag unchanged. povMirrored defaults to
            /// false, which Script passes explicitly for every sequence here.
            /// </summary>
            public Sequence1(string povChar, bool povMirrored = false)
                : base(povChar, povMirrored)
            {
            }

            /// <summary>
            /// Adds all thirteen lines in field order. LineID10 to LineID13 have two-digit
            /// suffixes, and each voice-over key spells out the full field name, so the key's
            /// digits must match the field that supplies the text.
            /// </summary>
            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, "Kiri", Assets.VO.GetFile($"RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheAirWorld+Sequence1.LineID1")));
                lines.Add(new DialogInfo(LineID2, "Akko", Assets.VO.GetFile($"RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheAirWorld+Sequence1.LineID2")));
                lines.Add(new DialogInfo(LineID3, "Kiri", Assets.VO.GetFile($"RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheAirWorld+Sequence1.LineID3")));
                lines.Add(new DialogInfo(LineID4, "Akko", Assets.VO.GetFile($"RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheAirWorld+Sequence1.LineID4")));
                lines.Add(new DialogInfo(LineID5, "Kiri", Assets.VO.GetFile($"RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheAirWorld+Sequence1.LineID5")));
                lines.Add(new DialogInfo(LineID6, "Akko", Assets.VO.GetFile($"RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheAirWorld+Sequence1.LineID6")));
                lines.Add(new DialogInfo(LineID7, "Kiri", Assets.VO.GetFile($"RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheAirWorld+Sequence1.LineID7")));
                lines.Add(new DialogInfo(LineID8, "Akko", Assets.VO.GetFile($"RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheAirWorld+Sequence1.LineID8")));
                lines.Add(new DialogInfo(LineID9, "Kiri", Assets.VO.GetFile($"RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheAirWorld+Sequence1.LineID9")));
                lines.Add(new DialogInfo(LineID10, "Akko", Assets.VO.GetFile($"RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheAirWorld+Sequence1.LineID10")));
                lines.Add(new DialogInfo(LineID11, "Kiri", Assets.VO.GetFile($"RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheAirWorld+Sequence1.LineID11")));
                lines.Add(new DialogInfo(LineID12, "Akko", Assets.VO.GetFile($"RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheAirWorld+Sequence1.LineID12")));
                lines.Add(new DialogInfo(LineID13, "Kiri", Assets.VO.GetFile($"RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheAirWorld+Sequence1.LineID13")));
            }
        }
        /// <summary>
        /// A one-line Akko reply played between the emote and Kiri's step back, ordered as Sequence
        /// 02 of scene 060.
        /// </summary>
        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 060, Sequence 02")]
        public class Sequence2 : DialogSequence
        {
            [Localizable, LocMetadata("Character", "Akko", character: true)]
            public static string LineID1 = "Or that.";

            public Sequence2(string povChar, bool povMirrored = false)
                : base(povChar, povMirrored)
            {
            }

            /// <summary>
            /// Adds the single line with a key ending in +Sequence2.LineID1, which is distinct from
            /// the Sequence1 and Sequence3 keys only by the nested type name.
            /// </summary>
            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, "Akko", Assets.VO.GetFile($"RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheAirWorld+Sequence2.LineID1")));
            }
        }

        /// <summary>
        /// The closing four lines, played only after Kiri's step back, pause and turn, ordered as
        /// Sequence 03 of scene 060.
        /// </summary>
        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 060, Sequence 03")]
        public class Sequence3 : DialogSequence
        {
            [Localizable, LocMetadata("Character", "Kiri", character: true)]
            public static string LineID1 = "Hey, Akko?";
            [Localizable, LocMetadata("Character", "Akko", character: true)]
            public static string LineID2 = "Yes?";
            [Localizable, LocMetadata("Character", "Kiri", character: true)]
            public static string LineID3 = "I… umm... It’s been nice getting to know you, even if this whole thing is a huge mess.";
            [Localizable, LocMetadata("Character", "Akko", character: true)]
            public static string LineID4 = "Yeah, it really has been…";


            public Sequence3(string povChar, bool povMirrored = false)
                : base(povChar, povMirrored)
            {
            }

            /// <summary>
            /// Two Kiri lines and two Akko lines, alternating in the order added, with keys
            /// following the same Outer+Nested.Field pattern as the other sequences.
            /// </summary>
            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, "Kiri", Assets.VO.GetFile($"RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheAirWorld+Sequence3.LineID1")));
                lines.Add(new DialogInfo(LineID2, "Akko", Assets.VO.GetFile($"RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheAirWorld+Sequence3.LineID2")));
                lines.Add(new DialogInfo(LineID3, "Kiri", Assets.VO.GetFile($"RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheAirWorld+Sequence3.LineID3")));
                lines.Add(new DialogInfo(LineID4, "Akko", Assets.VO.GetFile($"RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheAirWorld+Sequence3.LineID4")));
            }
        }
    }
}
