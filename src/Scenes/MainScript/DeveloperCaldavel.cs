/*
 * Holds one developer character's line; GetDialog wraps it in a Sequence1 whose point of view is
 * the current actor, and FillLines adds the line with its speaker key and voice clip.
 */
using System.Collections.Generic;
using RalsaFen.Dialogue;
using Franca.Localization;

namespace RalsaFen.Scenes.MainScript
{
    public class DeveloperCaldavel : SimpleDialog
    {
        protected override DialogSequence GetDialog()
        {
            return new Sequence1(DialogEntity?.ActorName);
        }

        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 089, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            [Localizable(false)]
            [LocMetadata("Character", "DevCaldavel", true)]
            public static string LineID1 = "Taylor Quinn: Here! Have some snacks!";

            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored) {}

            protected override void FillLines(List<DialogInfo> lines)
            {
                // The voice key is a literal that spells out namespace, class, nested type and
                // field; renaming any of them leaves this string unchanged.
                lines.Add(new DialogInfo(LineID1, @"DevCaldavel", Assets.VO.GetFile(@"RalsaFen.Scenes.MainScript.DeveloperCaldavel+Sequence1.LineID1")));
            }
        }
    }
}
