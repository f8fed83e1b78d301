/*
 * Delivers one voiced dialog line. GetDialog passes the actor's name to Sequence1, and FillLines
 * supplies the LineID1 text, its speaker key and its voice clip.
 */
using Franca.Localization;
using System.Collections.Generic;

namespace RalsaFen.Scenes.MainScript {
    public class DeveloperJosh : SimpleDialog {

        protected override Dialogue.DialogSequence GetDialog() {
            // If DialogEntity is null, the POV character given to the sequence is null.
            return new Sequence1(DialogEntity?.ActorName);
        }

        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 096, Sequence 01")]
        public class Sequence1 : Dialogue.DialogSequence {
            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }

            [Localizable(false, null)]
            [LocMetadata("Character", "DevKevin", true)]
            public static string LineID1 = "Kevin Ostrand: Oh no, someone jiggle the antenna, my tracking's gone out again!";

            protected override void FillLines(List<DialogInfo> lines) {
                // The voice clip key follows the form "Namespace.Outer+Sequence1.LineID1", so it
                // is tied to these type and field names.
                lines.Add(new DialogInfo(LineID1, "DevKevin", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.DeveloperJosh+Sequence1.LineID1")));
            }
        }
    }
}
