/*
 * Gives one voiced dialog line. GetDialog passes the actor name into Sequence1, and its FillLines
 * appends the LineID1 text with a speaker key and the voice file that matches it.
 */
using Franca.Localization;
using System.Collections.Generic;

namespace RalsaFen.Scenes.MainScript {
    public class DeveloperEniko : SimpleDialog {

        protected override Dialogue.DialogSequence GetDialog() {
            // DialogEntity may be null, and in that case the POV character passed on is null.
            return new Sequence1(DialogEntity?.ActorName);
        }

        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 081, Sequence 01")]
        public class Sequence1 : Dialogue.DialogSequence {
            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }

            [Localizable(false, null)]
            [LocMetadata("Character", "DevGreta", true)]
            public static string LineID1 = "Greta Lindqvist: I snuck a fantasy console into the game, all the minigames were made with it. You can make your own with Lua, give it a try!";

            protected override void FillLines(List<DialogInfo> lines) {
                // The voice file lookup uses the full nested type name ("Outer+Sequence1") plus
                // ".LineID1", so renaming the class or field breaks it.
                lines.Add(new DialogInfo(LineID1, "DevGreta", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.DeveloperEniko+Sequence1.LineID1")));
            }
        }
    }
}
