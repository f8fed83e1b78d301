/*
 * Runs the guide's shell-jump lesson with a one-time introduction. Script plays the three-line
 * welcome only while the game state lacks Flag, then adds Flag and always plays the five-line
 * lesson. On a first visit the player hears eight lines; on later visits, five. Setup only turns
 * the guide toward the player, and the scene can be neither skipped nor suppressed.
 */
using System.Collections.Generic;
using RalsaFen.Dialogue;
using Franca.Localization;

namespace RalsaFen.Scenes.MainScript
{
    public class GoblinGuideShellJump : Scene
    {
        /// <summary>
        /// The string itself is the flag's identity, so changing its text makes any state holding
        /// the old text count as not yet introduced.
        /// </summary>
        public const string Flag = "Goblin's Grotto intro done";
        public override void Setup()
        {
            var goblin = Character.GetEntity("GoblinGuide");
            FacePlayer(goblin);
        }

        public override IEnumerable<ISceneAction> Script()
        {
            var goblin = Character.GetEntity("GoblinGuide");
            // Without the guide there is no dialog, and Flag is not set either, because the script
            // ends before reaching it.
            if (goblin == null) yield break;

            // This check must stay before the Add below; swapping them would hide the welcome even
            // on the first visit.
            if (!Core.GameState.HasFlag(Flag))
            {
                yield return Dialogue(new Sequence1("GoblinGuide", goblin.Mirror));
            }
            // This runs only after the iterator is resumed past the welcome, and it runs on every
            // visit, including visits where the flag is already present.
            Core.GameState.Flags.Add(Flag);
            // Sequence2 is yielded on every path, so the lesson replays each time the scene runs.
            yield return Dialogue(new Sequence2("GoblinGuide", goblin.Mirror));
        }

        public override bool CanSkip
        {
            get { return false; }
        }

        public override bool CanSuppress
        {
            get { return false; }
        }

        /// <summary>
        /// This is the welcome sequence, shown only when Flag is absent.
        /// </summary>
        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 077, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            [Localizable(false)]
            [LocMetadata("Character", "Goblin", true)]
            public static string LineID1 = "Yo! Welcome to the Goblin's Grotto! How about a challenge?";

            [Localizable(false)]
            [LocMetadata("Character", "Goblin", true)]
            public static string LineID2 = "Before you jump in, be warned: This is not for everyone, and there is no real reward. You get no items, and only one hit.";

            [Localizable(false)]
            [LocMetadata("Character", "Goblin", true)]
            public static string LineID3 = "If it feels too hard, just take a step back and try again later!";

            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored) {}

            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, @"Goblin", Assets.VO.GetFile(@"RalsaFen.Scenes.MainScript.GoblinGuideShellJump+Sequence1.LineID1")));
                lines.Add(new DialogInfo(LineID2, @"Goblin", Assets.VO.GetFile(@"RalsaFen.Scenes.MainScript.GoblinGuideShellJump+Sequence1.LineID2")));
                lines.Add(new DialogInfo(LineID3, @"Goblin", Assets.VO.GetFile(@"RalsaFen.Scenes.MainScript.GoblinGuideShellJump+Sequence1.LineID3")));
            }
        }

        /// <summary>
        /// It shares scene 077 with Sequence1 and takes sequence number 02, which keeps the lesson
        /// after the welcome in localization order.
        /// </summary>
        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 077, Sequence 02")]
        public class Sequence2 : DialogSequence
        {
            [Localizable(false)]
            [LocMetadata("Character", "Goblin", true)]
            public static string LineID1 = "Let me teach you an important skill: The Shell Jump!";

            [Localizable(false)]
            [LocMetadata("Character", "Goblin", true)]
            public static string LineID2 = "Jump, then release [[RUNGRAB]] just as you’re about level with the coin.";

            [Localizable(false)]
            [LocMetadata("Character", "Goblin", true)]
            public static string LineID3 = "The trick to landing on the shell is to release the [[JUMP]] button because you fall more quickly when it isn’t pressed.";

            [Localizable(false)]
            [LocMetadata("Character", "Goblin", true)]
            public static string LineID4 = "When you’re about to land on the shell, repress and hold [[JUMP]] so you do a high bounce.";

            [Localizable(false)]
            [LocMetadata("Character", "Goblin", true)]
            public static string LineID5 = "You can do it, don't give up!";

            public Sequence2(string povChar, bool povMirrored = false) : base(povChar, povMirrored) {}

            protected override void FillLines(List<DialogInfo> lines)
            {
                // Five entries are added in field order, each voice key naming Sequence2 and its
                // own field.
                lines.Add(new DialogInfo(LineID1, @"Goblin", Assets.VO.GetFile(@"RalsaFen.Scenes.MainScript.GoblinGuideShellJump+Sequence2.LineID1")));
                lines.Add(new DialogInfo(LineID2, @"Goblin", Assets.VO.GetFile(@"RalsaFen.Scenes.MainScript.GoblinGuideShellJump+Sequence2.LineID2")));
                lines.Add(new DialogInfo(LineID3, @"Goblin", Assets.VO.GetFile(@"RalsaFen.Scenes.MainScript.GoblinGuideShellJump+Sequence2.LineID3")));
                lines.Add(new DialogInfo(LineID4, @"Goblin", Assets.VO.GetFile(@"RalsaFen.Scenes.MainScript.GoblinGuideShellJump+Sequence2.LineID4")));
                lines.Add(new DialogInfo(LineID5, @"Goblin", Assets.VO.GetFile(@"RalsaFen.Scenes.MainScript.GoblinGuideShellJump+Sequence2.LineID5")));
            }
        }
    }
}
