/*
 * Returns a dialog with one voiced line. GetDialog creates Sequence1 for the current actor, and
 * FillLines adds LineID1 along with its speaker key and voice clip.
 */
using Franca.Localization;
using System.Collections.Generic;

namespace RalsaFen.Scenes.MainScript {
    public class DeveloperEd : SimpleDialog {

        protected override Dialogue.DialogSequence GetDialog() {
            // When DialogEntity is null, the ?. operator yields null as the POV character instead
            // of throwing.
            return new Sequence1(DialogEntity?.ActorName);
        }

        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 094, Sequence 01")]
        public class Sequence1 : Dialogue.DialogSequence {
            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }

            [Localizable(false, null)]
            [LocMetadata("Character", "DevHarold", true)]
            public static string LineID1 = "Harold Beaumont: Snes is pronounced Snes. One word. Rhymes with bless.";

            protected override void FillLines(List<DialogInfo> lines) {
                // The clip key combines the nested type name, joined with '+', and the field name,
                // so it follows this class and field.
                lines.Add(new DialogInfo(LineID1, "DevHarold", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.DeveloperEd+Sequence1.LineID1")));
            }
        }
    }
}
