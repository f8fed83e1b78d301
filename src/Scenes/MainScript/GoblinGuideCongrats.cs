/*
 * Plays the guide's congratulation: Setup turns the GoblinGuide entity toward the player, and
 * Script looks it up again and plays one two-line dialog. If the entity is missing, Script yields
 * nothing and the scene ends without dialog. The scene reports that it can be neither skipped nor
 * suppressed.
 */
using System.Collections.Generic;
using RalsaFen.Dialogue;
using Franca.Localization;

namespace RalsaFen.Scenes.MainScript
{
    public class GoblinGuideCongrats : Scene
    {
        public override void Setup()
        {
            // Setup and Script each look up the entity by the same name; the result is not kept
            // between them.
            var goblin = Character.GetEntity("GoblinGuide");
            FacePlayer(goblin);
        }

        public override IEnumerable<ISceneAction> Script()
        {
            var goblin = Character.GetEntity("GoblinGuide");
            if (goblin == null) yield break;

            // The guide's Mirror value becomes the sequence's mirrored flag, unlike the developer
            // dialogs, which leave it false.
            yield return Dialogue(new Sequence1("GoblinGuide", goblin.Mirror));
        }

        public override bool CanSkip
        {
            get { return false; }
        }

        public override bool CanSuppress
        {
            get { return false; }
        }

        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 080, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            [Localizable(false)]
            [LocMetadata("Character", "Goblin", true)]
            public static string LineID1 = "Great job! The three levels ahead of you are a lot like this: Tough challenges, with only one path to success. It's like a rhythm.";

            [Localizable(false)]
            [LocMetadata("Character", "Goblin", true)]
            public static string LineID2 = "Again, if it's frustrating, try coming back later! And you can always practice with me any time. Good luck!";

            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored) {}

            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, @"Goblin", Assets.VO.GetFile(@"RalsaFen.Scenes.MainScript.GoblinGuideCongrats+Sequence1.LineID1")));
                lines.Add(new DialogInfo(LineID2, @"Goblin", Assets.VO.GetFile(@"RalsaFen.Scenes.MainScript.GoblinGuideCongrats+Sequence1.LineID2")));
            }
        }
    }
}
