/*
 * Shows a single voiced line. GetDialog builds Sequence1 for the current actor, and FillLines adds
 * LineID1 with its speaker key and voice file.
 */
using Franca.Localization;
using System.Collections.Generic;

namespace RalsaFen.Scenes.MainScript {
    public class DeveloperNjord : SimpleDialog {

        protected override Dialogue.DialogSequence GetDialog() {
            // A null DialogEntity makes the POV character null here.
            return new Sequence1(DialogEntity?.ActorName);
        }

        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 085, Sequence 01")]
        public class Sequence1 : Dialogue.DialogSequence {
            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }

            [Localizable(false, null)]
            [LocMetadata("Character", "DevPeter", true)]
            public static string LineID1 = "Peter Lindgren: I based Yuzu’s behavior on my cat Freya.";

            protected override void FillLines(List<DialogInfo> lines) {
                // The voice file key is the nested type's reflection name, with '+', followed by
                // ".LineID1", so it depends on these names.
                lines.Add(new DialogInfo(LineID1, "DevPeter", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.DeveloperNjord+Sequence1.LineID1")));
            }
        }
    }
}
