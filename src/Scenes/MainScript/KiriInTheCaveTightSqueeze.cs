/*
 * Runs a cutscene before a narrow passage. Setup zeroes Kiri's SpeedX. Script brings the camera to
 * tile row 12 when it is lower than that, faces Kiri right and plays a two-line monologue.
 * OnFinish unlocks the camera and shows the "groundSlideTutorial" text area.
 */
using System.Collections.Generic;
using Franca;
using Franca.Localization;
using RalsaFen.Dialogue;
using RalsaFen.Maps;

namespace RalsaFen.Scenes.MainScript
{
    public class KiriInTheCaveTightSqueeze : Scene
    {
        [Localizable(false, "Kiri ground slide tutorial")]
        public static string TutorialText = "[[DOWN]][[RUNGRAB]] to ground slide";

        public override void Setup()
        {
            var kiri = Kiri.GetEntity();
            kiri.SpeedX = 0;
        }

        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 010, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored)
            {
            }

            [LocMetadata("Character", "Kiri", true)]
            [Localizable(false)] public static string LineID1 = "Okay Kiri… There probably aren’t really a bunch of spiders in that cramped hole.";
            [LocMetadata("Character", "Kiri", true)]
            [Localizable(false)] public static string LineID2 = "You’ve got this! One quick slide, and you’re through.";

            /// <summary>
            /// Lines are added in display order. Each voice file key is the nested type's full name
            /// plus "." plus the field name, for example
            /// "RalsaFen.Scenes.MainScript.KiriInTheCaveTightSqueeze+Sequence1.LineID2".
            /// </summary>
            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, "Kiri", Assets.VO.GetFile(typeof(Sequence1).FullName + "." + nameof(LineID1))));
                lines.Add(new DialogInfo(LineID2, "Kiri", Assets.VO.GetFile(typeof(Sequence1).FullName + "." + nameof(LineID2))));
            }
        }

        public override IEnumerable<ISceneAction> Script()
        {
            // Only a row greater than 12 triggers the move. The X tile is kept, so the camera
            // shifts vertically only, for example from (40, 14) to (40, 12).
            if (Camera.TilePos.Y > 12)
                yield return MoveCamera(new Vector2(Camera.TilePos.X, 12), false, .5);

            var kiri = Kiri.GetEntity();
            kiri.Face(Direction.Right);

            yield return Dialogue(new Sequence1("Kiri"));
        }

        protected override void OnFinish()
        {
            // Runs on every finish, including when Script yielded no camera move.
            Camera.Unlock();
            ShowTutorialText(Map);
        }

        void ShowTutorialText(MapInstance map)
        {
            Maps.TextArea.ShowTextAreaWithName(map, "groundSlideTutorial");
        }
    }
}
