/*
 * Plays a cave cutscene. Setup stops Kiri's horizontal motion. Script first pulls the camera back
 * to tile row 12 when it sits below that row, then faces Kiri right and runs a single dialogue
 * line. OnFinish unlocks the camera and shows the "getaStompTutorial" text area.
 */
using System.Collections.Generic;
using Franca;
using Franca.Localization;
using RalsaFen.Dialogue;
using RalsaFen.Maps;

namespace RalsaFen.Scenes.MainScript
{
    public class KiriInTheCaveGetaStomp : Scene
    {
        [Localizable(false, "Kiri geta stomp tutorial")]
        public static string TutorialText = "[[DOWN]][[RUNGRAB]] while airborne to geta stomp";

        public override void Setup()
        {
            var kiri = Kiri.GetEntity();
            kiri.SpeedX = 0;
        }

        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 011, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored)
            {
            }

            [LocMetadata("Character", "Kiri", true)]
            [Localizable(false)] public static string LineID1 = "Another obstacle, really? At least this one should break with one good stomp.";

            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, "Kiri", Assets.VO.GetFile(typeof(Sequence1).FullName + "." + nameof(LineID1))));
            }
        }

        public override IEnumerable<ISceneAction> Script()
        {
            // Clamps the camera row. At TilePos.Y 15 the camera moves to (X, 12) with the .5
            // argument. At 12 or less no move is yielded, and the dialogue starts at once.
            if (Camera.TilePos.Y > 12)
                yield return MoveCamera(new Vector2(Camera.TilePos.X, 12), false, .5);

            var kiri = Kiri.GetEntity();
            kiri.Face(Direction.Right);

            yield return Dialogue(new Sequence1("Kiri"));
        }

        protected override void OnFinish()
        {
            // Unlock runs on every finish, whether or not Script moved the camera.
            Camera.Unlock();
            ShowTutorialText(Map);
        }

        void ShowTutorialText(MapInstance map)
        {
            Maps.TextArea.ShowTextAreaWithName(map, "getaStompTutorial");
        }
    }
}
