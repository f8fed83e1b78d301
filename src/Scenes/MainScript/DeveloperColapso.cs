/*
 * Builds a dialog that holds exactly one voiced line. GetDialog hands the actor name to Sequence1,
 * and Sequence1's FillLines adds LineID1 with its speaker key and audio.
 */
using Franca.Localization;
using System.Collections.Generic;

namespace RalsaFen.Scenes.MainScript {
    public class DeveloperColapso : SimpleDialog {

        protected override Dialogue.DialogSequence GetDialog() {
            // The null-conditional operator turns a missing DialogEntity into a null POV name.
            return new Sequence1(DialogEntity?.ActorName);
        }

        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 093, Sequence 01")]
        public class Sequence1 : Dialogue.DialogSequence {
            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }

            [Localizable(false, null)]
            [LocMetadata("Character", "DevRafael", true)]
            public static string LineID1 = "Rafael Monteiro Braga: Myah! Here’s to one triumph, let’s have plenty more!";

            protected override void FillLines(List<DialogInfo> lines) {
                // The audio key is the nested class's full type name plus the field name, so
                // renaming either one breaks the lookup.
                lines.Add(new DialogInfo(LineID1, "DevRafael", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.DeveloperColapso+Sequence1.LineID1")));
            }
        }
    }
}
