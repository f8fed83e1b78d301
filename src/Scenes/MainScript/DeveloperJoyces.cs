/*
 * Builds a dialog of one voiced line. GetDialog wraps the current actor name in Sequence1, and
 * FillLines adds LineID1 with the speaker key and its clip.
 */
using Franca.Localization;
using System.Collections.Generic;

namespace RalsaFen.Scenes.MainScript {
    public class DeveloperJoyces : SimpleDialog {

        protected override Dialogue.DialogSequence GetDialog() {
            // The ?. operator passes null as the POV name when there is no DialogEntity.
            return new Sequence1(DialogEntity?.ActorName);
        }

        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 088, Sequence 01")]
        public class Sequence1 : Dialogue.DialogSequence {
            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }

            [Localizable(false, null)]
            [LocMetadata("Character", "DevMarisol", true)]
            public static string LineID1 = "Marisol: Life without music is life unlived. Listen with your whole self!";

            protected override void FillLines(List<DialogInfo> lines) {
                // The clip lookup key is the nested type's full name joined by '+' and then
                // ".LineID1", so renaming the class breaks the lookup.
                lines.Add(new DialogInfo(LineID1, "DevMarisol", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.DeveloperJoyces+Sequence1.LineID1")));
            }
        }
    }
}
