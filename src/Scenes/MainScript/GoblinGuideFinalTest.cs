/*
 * Shows the guide's one-line prompt before the final test: Setup turns the GoblinGuide entity
 * toward the player, and Script plays the line only if the entity can still be found, using the
 * guide's Mirror value as the mirroring flag. Neither skipping nor suppressing is allowed.
 */
using System.Collections.Generic;
using RalsaFen.Dialogue;
using Franca.Localization;

namespace RalsaFen.Scenes.MainScript
{
    public class GoblinGuideFinalTest : Scene
    {
        public override void Setup()
        {
            var goblin = Character.GetEntity("GoblinGuide");
            FacePlayer(goblin);
        }

        public override IEnumerable<ISceneAction> Script()
        {
            var goblin = Character.GetEntity("GoblinGuide");
            // yield break ends the iterator with no actions, so no dialog appears when the guide
            // is missing.
            if (goblin == null) yield break;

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

        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 079, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            [Localizable(false)]
            [LocMetadata("Character", "Goblin", true)]
            public static string LineID1 = "One more test before the real thing. Tie it all together, and don't give up!";

            /// <summary>
            /// Script builds Sequence1 with an explicit mirrored value, so the default of false is
            /// not used here.
            /// </summary>
            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored) {}

            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, @"Goblin", Assets.VO.GetFile(@"RalsaFen.Scenes.MainScript.GoblinGuideFinalTest+Sequence1.LineID1")));
            }
        }
    }
}
