/*
 * Gives one developer character a single voiced line: GetDialog creates Sequence1 for the current
 * actor, and FillLines adds the line with its speaker key and voice clip.
 */
using System.Collections.Generic;
using RalsaFen.Dialogue;
using Franca.Localization;

namespace RalsaFen.Scenes.MainScript
{
    public class DeveloperRennelix : SimpleDialog
    {
        protected override DialogSequence GetDialog()
        {
            return new Sequence1(DialogEntity?.ActorName);
        }

        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 084, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            [Localizable(false)]
            [LocMetadata("Character", "DevShoe", true)]
            public static string LineID1 = "Riley \"Bootcap\" Morrow: Heeey! Sam! Lee! Pop's working on games like this!";

            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored) {}

            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, @"DevShoe", Assets.VO.GetFile(@"RalsaFen.Scenes.MainScript.DeveloperRennelix+Sequence1.LineID1")));
            }
        }
    }
}
