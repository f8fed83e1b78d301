/*
 * Plays a single voiced line. GetDialog creates Sequence1 for the current actor, and FillLines
 * adds the one LineID1 entry with its speaker key and matching voice file.
 */
using Franca.Localization;
using System.Collections.Generic;

namespace RalsaFen.Scenes.MainScript {
    public class DeveloperAnthony : SimpleDialog {

        protected override Dialogue.DialogSequence GetDialog() {
            // If DialogEntity is null, ActorName is skipped and null is passed as the POV
            // character.
            return new Sequence1(DialogEntity?.ActorName);
        }

        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 086, Sequence 01")]
        public class Sequence1 : Dialogue.DialogSequence {
            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }

            [Localizable(false, null)]
            [LocMetadata("Character", "DevVictor", true)]
            public static string LineID1 = "Victor Halden: Hey, you made it to Goblin House! Congrats! Now give your thumbs some much needed rest!";

            protected override void FillLines(List<DialogInfo> lines) {
                // The voice lookup key repeats the declaring types and field name in the same form
                // as the reflection type name, so renaming the class or field changes the key.
                lines.Add(new DialogInfo(LineID1, "DevVictor", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.DeveloperAnthony+Sequence1.LineID1")));
            }
        }
    }
}
