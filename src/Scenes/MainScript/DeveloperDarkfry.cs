/*
 * Shows one voiced line. GetDialog constructs Sequence1 using the actor's name, and FillLines then
 * adds the LineID1 entry with its speaker key and sound file.
 */
using Franca.Localization;
using System.Collections.Generic;

namespace RalsaFen.Scenes.MainScript {
    public class DeveloperDarkfry : SimpleDialog {

        protected override Dialogue.DialogSequence GetDialog() {
            // If no DialogEntity is set, null is passed through as the POV character.
            return new Sequence1(DialogEntity?.ActorName);
        }

        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 087, Sequence 01")]
        public class Sequence1 : Dialogue.DialogSequence {
            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }

            [Localizable(false, null)]
            [LocMetadata("Character", "DevEmberlot", true)]
            public static string LineID1 = "Nikos Pallantis: Hello it’s me, Emberlot!";

            protected override void FillLines(List<DialogInfo> lines) {
                // The voice file is looked up by the text "Namespace.Outer+Sequence1.LineID1",
                // which has to match this nested type and field.
                lines.Add(new DialogInfo(LineID1, "DevEmberlot", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.DeveloperDarkfry+Sequence1.LineID1")));
            }
        }
    }
}
