/*
 * Kiri's meeting with the imprisoned Akko on the "elemental-prison" map. Setup centers the camera
 * between Yuzu and Akko, resets all five prison orb states to None and starts Kiri's theme. Script
 * runs Kiri in, plays an eight-line argument, frees the camera while Kiri walks back left, and
 * ends on a one-line aside. OnFinish unlocks an achievement and hands off through
 * AdvanceToPortalRealm.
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
    public class KirisAftermathpart2KirimeetsAkko : Scene
    {

        public override string MapFile => "elemental-prison";

        public override PlayerType? RequiredPlayer => PlayerType.Kiri;

        public override void Setup()
        {
            Entity akko = Akko.GetEntity();
            Entity kiri = Kiri.GetEntity();
            Entity yuzu = Yuzu.GetEntity();

            // Centers on the midpoint of Yuzu and Akko: Yuzu at (30, 10) and Akko at (36, 10) give
            // (33, 10).
            CenterCameraOn((yuzu.Position + akko.Position) / 2);

            // Passes the scene's Map, false, and five positional EleOrbState values, all None
            // here. The later prison scene passes a different mix, so each scene sets the five orb
            // states itself.
            ElementalPrison.Initialize(Map, false, EleOrbState.None, EleOrbState.None, EleOrbState.None, EleOrbState.None, EleOrbState.None);
            
            // Kiri's theme plays here, while the later prison scene plays Akko's.
            PlayMusic(AssetType.MusThemeKiri, true);
        }

        public override IEnumerable<ISceneAction> Script()
        {
            Entity kiri = Kiri.GetEntity();

            // Kiri runs to the fixed X 31.5 facing Right, whatever her starting position, using
            // the e.Run() callback.
            yield return MoveEntityTo(kiri, 31.5, Direction.Right, 1.35, e => e.Run());

            // Sequence1 starts only after the run-in action has been handed back; the view is not
            // mirrored.
            yield return Dialogue(new Sequence1("Kiri", false));

            // This call is not yielded. It runs as soon as control returns after the first
            // dialogue, before the walk back is handed out, so the camera is already unlocked
            // during that walk; 1.5 is passed as given.
            UnlockCamera(1.5);

            // No callback is passed here, unlike the run-in, so Kiri goes to X 22 facing Left
            // without e.Run().
            yield return MoveEntityTo(kiri, 22, Direction.Left, 1.35);
            // Passes true for povMirrored, the only mirrored dialogue in these scenes, right after
            // Kiri has turned left.
            yield return Dialogue(new Sequence2("Kiri", true));
        }

        protected override void OnFinish()
        {
            // Looks up the achievement by its string id and unlocks it before the portal-realm
            // hand-off on the next line.
            Core.Achievements.Unlock(Achievement.GetAchievement("GIRLFRIEND_STEALING_WITCH"));
            // Creates an AdvanceToPortalRealm with -1 and calls Finish on it at once, instead of
            // naming a map and scene as the first aftermath part does.
            new AdvanceToPortalRealm(-1).Finish();
        }
        /// <summary>
        /// Scene 026, Sequence 01: eight lines split between Akko and Kiri, with each field's
        /// speaker set in its LocMetadata.
        /// </summary>
        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 026, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            [Localizable, LocMetadata("Character", "Akko", character: true)]
            public static string LineID1 = "You! You’re that awful pelteno who had me kidnapped!";
            [Localizable, LocMetadata("Character", "Kiri", character: true)]
            public static string LineID2 = "No! It wasn’t like that at all.";
            [Localizable, LocMetadata("Character", "Kiri", character: true)]
            public static string LineID3 = "I just told the foxlings to distract you for a few minutes so that I could dance with Yuzu!";
            [Localizable, LocMetadata("Character", "Kiri", character: true)]
            public static string LineID4 = "I don’t know what happened, but it wasn’t me!";
            [Localizable, LocMetadata("Character", "Akko", character: true)]
            public static string LineID5 = "If that’s true, then you’ll let me out!";
            [Localizable, LocMetadata("Character", "Kiri", character: true)]
            public static string LineID6 = "I don’t know how!";
            [Localizable, LocMetadata("Character", "Akko", character: true)]
            public static string LineID7 = "Well, if you really are innocent, then prove it by collecting the keys from the elemental guardians!";
            [Localizable, LocMetadata("Character", "Kiri", character: true)]
            public static string LineID8 = "Ugh! They’re so long winded, but fine! I’ll get the keys for you!";

            public Sequence1(string povChar, bool povMirrored = false)
                : base(povChar, povMirrored)
            {
            }

            /// <summary>
            /// Adds the eight lines in field order. Each voice-over key follows the
            /// Outer+Nested.Field pattern for this class and has to match the field it pairs with.
            /// </summary>
            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, "Akko", Assets.VO.GetFile($"RalsaFen.Scenes.MainScript.KirisAftermathpart2KirimeetsAkko+Sequence1.LineID1")));
                lines.Add(new DialogInfo(LineID2, "Kiri", Assets.VO.GetFile($"RalsaFen.Scenes.MainScript.KirisAftermathpart2KirimeetsAkko+Sequence1.LineID2")));
                lines.Add(new DialogInfo(LineID3, "Kiri", Assets.VO.GetFile($"RalsaFen.Scenes.MainScript.KirisAftermathpart2KirimeetsAkko+Sequence1.LineID3")));
                lines.Add(new DialogInfo(LineID4, "Kiri", Assets.VO.GetFile($"RalsaFen.Scenes.MainScript.KirisAftermathpart2KirimeetsAkko+Sequence1.LineID4")));
                lines.Add(new DialogInfo(LineID5, "Akko", Assets.VO.GetFile($"RalsaFen.Scenes.MainScript.KirisAftermathpart2KirimeetsAkko+Sequence1.LineID5")));
                lines.Add(new DialogInfo(LineID6, "Kiri", Assets.VO.GetFile($"RalsaFen.Scenes.MainScript.KirisAftermathpart2KirimeetsAkko+Sequence1.LineID6")));
                lines.Add(new DialogInfo(LineID7, "Akko", Assets.VO.GetFile($"RalsaFen.Scenes.MainScript.KirisAftermathpart2KirimeetsAkko+Sequence1.LineID7")));
                lines.Add(new DialogInfo(LineID8, "Kiri", Assets.VO.GetFile($"RalsaFen.Scenes.MainScript.KirisAftermathpart2KirimeetsAkko+Sequence1.LineID8")));
            }
        }
        /// <summary>
        /// A single Kiri line played after the walk back, with the order key Sequence 02 of scene
        /// 026.
        /// </summary>
        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 026, Sequence 02")]
        public class Sequence2 : DialogSequence
        {
            [Localizable, LocMetadata("Character", "Kiri", character: true)]
            public static string LineID1 = "Ugh! I can’t believe I have to help that girlfriend-stealing witch!";

            public Sequence2(string povChar, bool povMirrored = false)
                : base(povChar, povMirrored)
            {
            }

            /// <summary>
            /// Adds its one line with the same key pattern, ending in +Sequence2.LineID1.
            /// </summary>
            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, "Kiri", Assets.VO.GetFile($"RalsaFen.Scenes.MainScript.KirisAftermathpart2KirimeetsAkko+Sequence2.LineID1")));
            }
        }
    }
}
