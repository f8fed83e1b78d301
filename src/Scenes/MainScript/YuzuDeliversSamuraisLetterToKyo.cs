/*
 * Plays Yuzu's letter delivery to Kyo: Setup turns Kyo toward the player, Script plays one
 * two-line Yuzu dialog if Kyo is found, and OnFinish records the delivery flag and unlocks an
 * achievement.
 */
using System.Collections.Generic;
using RalsaFen.Dialogue;
using Franca.Localization;

namespace RalsaFen.Scenes.MainScript
{
    public class YuzuDeliversSamuraisLetterToKyo : Scene
    {
        /// <summary>
        /// These flag names are public so other code can refer to them; this file itself only adds
        /// AchievedFlag.
        /// </summary>
        public const string RequiredFlag = "Obtained Kyo's letter";
        public const string AchievedFlag = "Delivered Kyo's letter";
        
        public override void Setup()
        {
            var kyo = Character.GetEntity("Kyo");
            FacePlayer(kyo);
        }

        public override IEnumerable<ISceneAction> Script()
        {
            var kyo = Character.GetEntity("Kyo");
            if (kyo == null) yield break;

            // Kyo's Mirror value sets the mirroring even though both lines are Yuzu's.
            yield return Dialogue(new Sequence1("Kyo", kyo.Mirror));
        }

        protected override void OnFinish()
        {
            // The flag is added only when both the game state and its flag set exist, while the
            // achievement below is unlocked either way.
            if (Core.GameState != null && Core.GameState.Flags != null)
            {
                Core.GameState.Flags.Add(AchievedFlag);
            }

            Core.Achievements.Unlock(Achievement.GetAchievement("FINAL_WORDS"));
        }

        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 076, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            [Localizable(false)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID1 = "Hi! I’ve got a letter for you. You may want to wait to open it until you’re not at work.";

            [Localizable(false)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID2 = "Okay, well, bye!";

            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored) {}

            protected override void FillLines(List<DialogInfo> lines)
            {
                // Two entries are added in field order, both with the Yuzu speaker key.
                lines.Add(new DialogInfo(LineID1, @"Yuzu", Assets.VO.GetFile(@"RalsaFen.Scenes.MainScript.YuzuDeliversSamuraisLetterToKyo+Sequence1.LineID1")));
                lines.Add(new DialogInfo(LineID2, @"Yuzu", Assets.VO.GetFile(@"RalsaFen.Scenes.MainScript.YuzuDeliversSamuraisLetterToKyo+Sequence1.LineID2")));
            }
        }
    }
}
