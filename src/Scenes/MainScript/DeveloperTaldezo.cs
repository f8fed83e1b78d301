/*
 * Provides one developer character's voiced line: GetDialog returns Sequence1 built from the
 * current actor's name, and FillLines supplies that single entry to the base sequence.
 */
using System.Collections.Generic;
using RalsaFen.Dialogue;
using Franca.Localization;

namespace RalsaFen.Scenes.MainScript
{
    public class DeveloperTaldezo : SimpleDialog
    {
        protected override DialogSequence GetDialog()
        {
            return new Sequence1(DialogEntity?.ActorName);
        }

        /// <summary>
        /// The scene and sequence numbers in this attribute set the sequence's place in the
        /// localization order, and the scene number is different in each developer file.
        /// </summary>
        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 092, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            [Localizable(false)]
            [LocMetadata("Character", "DevTaldezo", true)]
            public static string LineID1 = "Mira Holt: Trust in yourself a little, as a treat.";

            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored) {}

            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, @"DevTaldezo", Assets.VO.GetFile(@"RalsaFen.Scenes.MainScript.DeveloperTaldezo+Sequence1.LineID1")));
            }
        }
    }
}
