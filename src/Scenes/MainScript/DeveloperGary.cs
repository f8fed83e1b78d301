/*
 * Runs a dialog of exactly one voiced line. GetDialog builds Sequence1 from the actor's name, and
 * FillLines adds LineID1 with its speaker key and clip.
 */
using Franca.Localization;
using System.Collections.Generic;

namespace RalsaFen.Scenes.MainScript {
    public class DeveloperGary : SimpleDialog {

        protected override Dialogue.DialogSequence GetDialog() {
            // The null-conditional hands Sequence1 a null POV name when DialogEntity is missing.
            return new Sequence1(DialogEntity?.ActorName);
        }

        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 097, Sequence 01")]
        public class Sequence1 : Dialogue.DialogSequence {
            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }

            [Localizable(false, null)]
            [LocMetadata("Character", "DevWalter", true)]
            public static string LineID1 = "Walter P Ames: Establish, escalate, victory lap! That's how you make a trailer.";

            protected override void FillLines(List<DialogInfo> lines) {
                // The clip key mirrors the nested type's reflection name and the field name, so
                // both must stay in step with it.
                lines.Add(new DialogInfo(LineID1, "DevWalter", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.DeveloperGary+Sequence1.LineID1")));
            }
        }
    }
}
