/*
 * Defines one developer character's voiced line; GetDialog builds Sequence1 with the current actor
 * as point of view, and FillLines adds the line, speaker key and clip.
 */
using System.Collections.Generic;
using RalsaFen.Dialogue;
using Franca.Localization;

namespace RalsaFen.Scenes.MainScript
{
    public class DeveloperZentadex : SimpleDialog
    {
        protected override DialogSequence GetDialog()
        {
            return new Sequence1(DialogEntity?.ActorName);
        }

        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 095, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            [Localizable(false)]
            [LocMetadata("Character", "DevZentadex", true)]
            public static string LineID1 = "Casey Marsh: …[[BR]](She’s thinking about ice cream)";

            /// <summary>
            /// The mirrored flag defaults to false, and GetDialog passes only the name, so this
            /// dialog always uses that default.
            /// </summary>
            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored) {}

            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, @"DevZentadex", Assets.VO.GetFile(@"RalsaFen.Scenes.MainScript.DeveloperZentadex+Sequence1.LineID1")));
            }
        }
    }
}
