/*
 * Sets up a short cave cutscene. Setup zeroes Kiri's horizontal speed, Script turns her right and
 * yields a one-line dialogue, and OnFinish shows the map text area named "wallJumpTutorial".
 */
using System.Collections.Generic;
using Franca.Localization;
using RalsaFen.Dialogue;

namespace RalsaFen.Scenes.MainScript
{
    public class KiriInTheCaveBridgeOut : Scene
    {
        /// <summary>
        /// Wall climbing tutorial text, kept as a static localizable string with a short
        /// description; the double-bracketed tokens are kept exactly as written.
        /// </summary>
        [Localizable(false, "Kiri wall climbing tutorial")]
        public static string TutorialText = "[[MOVEMENT]] towards wall to slide\n[[JUMP]] while sliding to jump\n\nAlternate sides to climb higher";

        public override void Setup()
        {
            var kiri = Kiri.GetEntity();
            kiri.SpeedX = 0;
        }

        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 009, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored)
            {
            }

            [LocMetadata("Character", "Kiri", true)]
            [Localizable(false)] public static string LineID1 = "Ugh! The stupid bridge is out. I guess I’ll have to find a way around.";

            protected override void FillLines(List<DialogInfo> lines)
            {
                // The voice file key joins the nested type's full name and the field name, giving
                // "RalsaFen.Scenes.MainScript.KiriInTheCaveBridgeOut+Sequence1.LineID1", so
                // renaming either one changes which file is looked up.
                lines.Add(new DialogInfo(LineID1, "Kiri", Assets.VO.GetFile(typeof(Sequence1).FullName + "." + nameof(LineID1))));
            }
        }

        public override IEnumerable<ISceneAction> Script()
        {
            var kiri = Kiri.GetEntity();
            kiri.Face(Direction.Right);

            yield return Dialogue(new Sequence1("Kiri"));
        }

        protected override void OnFinish()
        {
            ShowTutorialText(Map);
        }

        void ShowTutorialText(Maps.MapInstance map)
        {
            Maps.TextArea.ShowTextAreaWithName(map, "wallJumpTutorial");
        }
    }
}
