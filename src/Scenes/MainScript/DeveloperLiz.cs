/*
 * Plays one voiced line. GetDialog creates Sequence1 from the actor's name, and Sequence1's
 * FillLines adds the LineID1 text together with its speaker key and the matching voice file.
 */
using Franca.Localization;
using System.Collections.Generic;

namespace RalsaFen.Scenes.MainScript {
    public class DeveloperLiz : SimpleDialog {

        protected override Dialogue.DialogSequence GetDialog() {
            // When DialogEntity is null, a null POV character is passed instead of an exception
            // being thrown.
            return new Sequence1(DialogEntity?.ActorName);
        }

        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 082, Sequence 01")]
        public class Sequence1 : Dialogue.DialogSequence {
            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }

            [Localizable(false, null)]
            [LocMetadata("Character", "DevClara", true)]
            public static string LineID1 = "Clara Wendt: I made all those levels. So either yell at me if you disliked them, or leave a nice review if you liked ‘em.";

            protected override void FillLines(List<DialogInfo> lines) {
                // The voice key is built from the outer and nested class names, joined by '+',
                // followed by the field name, so it must follow any rename.
                lines.Add(new DialogInfo(LineID1, "DevClara", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.DeveloperLiz+Sequence1.LineID1")));
            }
        }
    }
}
