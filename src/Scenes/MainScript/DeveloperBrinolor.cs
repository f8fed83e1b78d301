/*
 * Supplies a single spoken line for one developer character: GetDialog builds Sequence1 from the
 * current actor's name, and Sequence1 fills its list with that line, its speaker key and its voice
 * clip.
 */
using System.Collections.Generic;
using RalsaFen.Dialogue;
using Franca.Localization;

namespace RalsaFen.Scenes.MainScript
{
    public class DeveloperBrinolor : SimpleDialog
    {
        protected override DialogSequence GetDialog()
        {
            // When DialogEntity is null, the null-conditional passes a null point-of-view name
            // here instead of throwing.
            return new Sequence1(DialogEntity?.ActorName);
        }

        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 099, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            [Localizable(false)]
            [LocMetadata("Character", "DevBrinolor", true)]
            public static string LineID1 = "Jordan Vale: Have you tried using a state machine?";

            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored) {}

            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, @"DevBrinolor", Assets.VO.GetFile(@"RalsaFen.Scenes.MainScript.DeveloperBrinolor+Sequence1.LineID1")));
            }
        }
    }
}
