/*
 * Supplies one voiced line when the dialog runs. GetDialog builds Sequence1, and Sequence1's
 * FillLines adds the LineID1 text together with its speaker key and voice clip.
 */
using Franca.Localization;
using System.Collections.Generic;

namespace RalsaFen.Scenes.MainScript {
    public class DeveloperAllie : SimpleDialog {

        protected override Dialogue.DialogSequence GetDialog() {
            // The null-conditional passes a null POV character when DialogEntity is null, so the
            // sequence is still built instead of throwing.
            return new Sequence1(DialogEntity?.ActorName);
        }

        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 083, Sequence 01")]
        public class Sequence1 : Dialogue.DialogSequence {
            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }

            [Localizable(false, null)]
            [LocMetadata("Character", "DevDana", true)]
            public static string LineID1 = "Dana Morrow: You made it through all that, huh? Impressive, nice work (I knew we shoulda built more crushers...)";

            protected override void FillLines(List<DialogInfo> lines) {
                // The clip key is the nested type's full name, with '+' between the outer and
                // nested class, followed by the field name.
                lines.Add(new DialogInfo(LineID1, "DevDana", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.DeveloperAllie+Sequence1.LineID1")));
            }
        }
    }
}
