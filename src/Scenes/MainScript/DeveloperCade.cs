/*
 * Produces a one-line voiced dialog. GetDialog wraps the current actor's name in Sequence1, and
 * its FillLines adds the single LineID1 text with speaker key and clip.
 */
using Franca.Localization;
using System.Collections.Generic;

namespace RalsaFen.Scenes.MainScript {
    public class DeveloperCade : SimpleDialog {

        protected override Dialogue.DialogSequence GetDialog() {
            // A null DialogEntity yields a null POV character rather than an exception.
            return new Sequence1(DialogEntity?.ActorName);
        }

        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 098, Sequence 01")]
        public class Sequence1 : Dialogue.DialogSequence {
            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }

            [Localizable(false, null)]
            [LocMetadata("Character", "DevOwen", true)]
            public static string LineID1 = "Owen Brandt, Miles \"MKWave\" Carver & Tomas Ferrel: RB17 ate all of the onigiri.";

            protected override void FillLines(List<DialogInfo> lines) {
                // The clip is found by the nested type's name, written Outer+Nested, plus
                // ".LineID1", so the key must track any rename.
                lines.Add(new DialogInfo(LineID1, "DevOwen", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.DeveloperCade+Sequence1.LineID1")));
            }
        }
    }
}
