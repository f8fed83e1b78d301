/*
 * Plays the guide's three-line advice about chaining the shell jump: Setup turns the GoblinGuide
 * entity toward the player, and Script fetches it again and plays one sequence if it exists. With
 * no flags or branches, every run shows the same three lines. The scene cannot be skipped or
 * suppressed.
 */
using System.Collections.Generic;
using RalsaFen.Dialogue;
using Franca.Localization;

namespace RalsaFen.Scenes.MainScript
{
    public class GoblinGuideShellChain : Scene
    {
        public override void Setup()
        {
            var goblin = Character.GetEntity("GoblinGuide");
            FacePlayer(goblin);
        }

        public override IEnumerable<ISceneAction> Script()
        {
            var goblin = Character.GetEntity("GoblinGuide");
            // A null lookup ends the script at once, and nothing else is yielded.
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

        /// <summary>
        /// In this attribute's numbering, scene 078 sits between the shell-jump lesson at 077 and
        /// the final test at 079.
        /// </summary>
        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 078, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            [Localizable(false)]
            [LocMetadata("Character", "Goblin", true)]
            public static string LineID1 = "Now chain your shell jump onto some new obstacles.";

            [Localizable(false)]
            [LocMetadata("Character", "Goblin", true)]
            public static string LineID2 = "If it feels overwhelming, practice your jump and come back.";

            [Localizable(false)]
            [LocMetadata("Character", "Goblin", true)]
            public static string LineID3 = "It's a task, but you can do it!";

            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored) {}

            protected override void FillLines(List<DialogInfo> lines)
            {
                // The three entries are added in field order, each with a voice key naming its own
                // field.
                lines.Add(new DialogInfo(LineID1, @"Goblin", Assets.VO.GetFile(@"RalsaFen.Scenes.MainScript.GoblinGuideShellChain+Sequence1.LineID1")));
                lines.Add(new DialogInfo(LineID2, @"Goblin", Assets.VO.GetFile(@"RalsaFen.Scenes.MainScript.GoblinGuideShellChain+Sequence1.LineID2")));
                lines.Add(new DialogInfo(LineID3, @"Goblin", Assets.VO.GetFile(@"RalsaFen.Scenes.MainScript.GoblinGuideShellChain+Sequence1.LineID3")));
            }
        }
    }
}
