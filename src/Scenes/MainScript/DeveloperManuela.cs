/*
 * Returns a one-line voiced dialog. GetDialog hands the actor name to Sequence1, and its FillLines
 * appends the LineID1 entry with its speaker key and audio clip.
 */
using Franca.Localization;
using System.Collections.Generic;

namespace RalsaFen.Scenes.MainScript {
    public class DeveloperManuela : SimpleDialog {

        protected override Dialogue.DialogSequence GetDialog() {
            // The null-conditional turns a missing DialogEntity into a null POV character rather
            // than an exception.
            return new Sequence1(DialogEntity?.ActorName);
        }

        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 090, Sequence 01")]
        public class Sequence1 : Dialogue.DialogSequence {
            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }

            [Localizable(false, null)]
            [LocMetadata("Character", "DevBeatriz", true)]
            public static string LineID1 = "Beatriz Olmedo: Everyone asks me my opinion on graphics. Personally, I think they're a good idea.";

            protected override void FillLines(List<DialogInfo> lines) {
                // The audio lookup string has the form "Namespace.Outer+Sequence1.LineID1" and has
                // to match this type and field exactly.
                lines.Add(new DialogInfo(LineID1, "DevBeatriz", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.DeveloperManuela+Sequence1.LineID1")));
            }
        }
    }
}
