/*
 * Kiri's first aftermath cutscene on the "cutscene-kiri-aftermath" map. Setup frames the camera
 * relative to Erin. Script runs Kiri toward Erin and then plays the nine-line Kiri and Erin
 * dialogue held in the nested Sequence1. OnFinish switches to the elemental prison map with the
 * next scene. Script is a C# iterator, so each step is handed out by yield return, and the code
 * after it resumes only when the caller asks for the next item.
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
    public class KirisAftermathpart1 : Scene
    {
        public override string MapFile => "cutscene-kiri-aftermath";

        /// <summary>
        /// The return type is a nullable PlayerType, but this scene always answers Kiri and never
        /// null.
        /// </summary>
        public override PlayerType? RequiredPlayer => PlayerType.Kiri;

        public override void Setup()
        {
            Entity erin = Erin.GetEntity();
            // The camera center sits 2.5 units left of Erin at her current Y: Erin at (40, 12)
            // centers the view on (37.5, 12).
            CenterCameraOn(new Vector2(erin.X - 2.5, erin.Y));
        }

        public override IEnumerable<ISceneAction> Script()
        {
            Entity kiri = Kiri.GetEntity();
            Entity erin = Erin.GetEntity();

            // The target X is read from Erin when the iterator reaches this line, so Erin at X 40
            // sends Kiri to X 27, which is 13 units to her left, facing Right. The 1.2 and the
            // callback e => e.Run() are passed through as given.
            yield return MoveEntityTo(kiri, erin.X - 13, Direction.Right, 1.2, e => e.Run());
            // This is only handed out after the move action has been returned. Kiri is the
            // point-of-view name, and the flag asks for no mirroring.
            yield return Dialogue(new Sequence1("Kiri", false));
        }

        protected override void OnFinish()
        {
            // Loads the elemental prison map through Assets.Get and pairs it with a fresh
            // KirisAftermathpart2KirimeetsAkko, so the story moves straight into that scene.
            ChangeScene(Assets.Get<Map>(AssetType.MapElementalPrison), new KirisAftermathpart2KirimeetsAkko());
        }
        /// <summary>
        /// The order key "Scene 025, Sequence 01" places these lines for localization. Each LineID
        /// field is a localizable static string whose LocMetadata names its speaker.
        /// </summary>
        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 025, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            [Localizable, LocMetadata("Character", "Kiri", character: true)]
            public static string LineID1 = "Erin? What are you doing here?";
            [Localizable, LocMetadata("Character", "Erin", character: true)]
            public static string LineID2 = "Kiri, everyone is blaming you for what happened in the village.";
            [Localizable, LocMetadata("Character", "Kiri", character: true)]
            public static string LineID3 = "But this isn't what I planned at all! I don’t know how everything went so wrong.";
            [Localizable, LocMetadata("Character", "Erin", character: true)]
            public static string LineID4 = "You might not have meant for it to happen, but you’re the one being held responsible.";
            [Localizable, LocMetadata("Character", "Erin", character: true)]
            public static string LineID5 = "You need to go and make it right.";
            [Localizable, LocMetadata("Character", "Kiri", character: true)]
            public static string LineID6 = "I don’t even know where they took that annoying human witch!";
            [Localizable, LocMetadata("Character", "Erin", character: true)]
            public static string LineID7 = "She’s in the elemental prison. Just be careful, Lord Kamino is really angry.";
            [Localizable, LocMetadata("Character", "Erin", character: true)]
            public static string LineID8 = "He’s going to do everything he can to capture you and strip you of your position as your father’s heir.";
            [Localizable, LocMetadata("Character", "Erin", character: true)]
            public static string LineID9 = "I’m sorry that I can't do more for you, but at least you have a bit of a head start now. Good luck, Kiri.";

            /// <summary>
            /// Forwards the point-of-view name and mirror flag to DialogSequence unchanged.
            /// povMirrored defaults to false, and Script passes false explicitly.
            /// </summary>
            public Sequence1(string povChar, bool povMirrored = false)
                : base(povChar, povMirrored)
            {
            }

            /// <summary>
            /// Appends all nine lines, so list order follows the Add calls. The speaker name given
            /// to each DialogInfo repeats the one in that field's LocMetadata.
            /// </summary>
            protected override void FillLines(List<DialogInfo> lines)
            {
                // The voice-over key is the .NET nested type name (Outer+Nested) plus the field
                // name, written as a literal. Renaming the class, the nested type or a field
                // leaves the key unchanged, so it must be kept matched by hand.
                lines.Add(new DialogInfo(LineID1, "Kiri", Assets.VO.GetFile($"RalsaFen.Scenes.MainScript.KirisAftermathpart1+Sequence1.LineID1")));
                lines.Add(new DialogInfo(LineID2, "Erin", Assets.VO.GetFile($"RalsaFen.Scenes.MainScript.KirisAftermathpart1+Sequence1.LineID2")));
                lines.Add(new DialogInfo(LineID3, "Kiri", Assets.VO.GetFile($"RalsaFen.Scenes.MainScript.KirisAftermathpart1+Sequence1.LineID3")));
                lines.Add(new DialogInfo(LineID4, "Erin", Assets.VO.GetFile($"RalsaFen.Scenes.MainScript.KirisAftermathpart1+Sequence1.LineID4")));
                lines.Add(new DialogInfo(LineID5, "Erin", Assets.VO.GetFile($"RalsaFen.Scenes.MainScript.KirisAftermathpart1+Sequence1.LineID5")));
                lines.Add(new DialogInfo(LineID6, "Kiri", Assets.VO.GetFile($"RalsaFen.Scenes.MainScript.KirisAftermathpart1+Sequence1.LineID6")));
                lines.Add(new DialogInfo(LineID7, "Erin", Assets.VO.GetFile($"RalsaFen.Scenes.MainScript.KirisAftermathpart1+Sequence1.LineID7")));
                lines.Add(new DialogInfo(LineID8, "Erin", Assets.VO.GetFile($"RalsaFen.Scenes.MainScript.KirisAftermathpart1+Sequence1.LineID8")));
                lines.Add(new DialogInfo(LineID9, "Erin", Assets.VO.GetFile($"RalsaFen.Scenes.MainScript.KirisAftermathpart1+Sequence1.LineID9")));
            }
        }
    }
}
