/*
 * Plays the Samurai conversation after the water world, scene 033. Script passes through
 * SamuraiChat.StartCutscene's actions, yields one nine-line dialogue seen from Yuzu's point of
 * view, then passes through SamuraiChat.EndCutscene's actions. Unlike the ice-world scene, it
 * overrides no OnFinish, so it adds no flag of its own.
 */
using Franca.Localization;
using RalsaFen.Dialogue;
using System.Collections.Generic;

namespace RalsaFen.Scenes.MainScript
{
	/// <summary>
	/// Scene_33
	/// </summary>
	public class YuzutalkstotheSamuraiaftertheWaterWorld : Scene
	{
        /// <summary>
        /// SeenBefore goes to StartCutscene as given. The foreach loops re-yield each helper action
        /// one at a time, so start actions, the dialogue and end actions come out as one flat
        /// sequence.
        /// </summary>
        public override IEnumerable<ISceneAction> Script()
        {
            foreach (ISceneAction action in SamuraiChat.StartCutscene(this, SeenBefore))
            {
                yield return action;
            }

            yield return Dialogue(new Sequence1("Yuzu"));

            foreach (ISceneAction action in SamuraiChat.EndCutscene(this))
            {
                yield return action;
            }
        }

        /// <summary>
        /// Sequence 01 under scene 033 is the localization order key for this dialogue, matching
        /// the Scene_33 summary.
        /// </summary>
        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 033, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored)
            {
            }

            /// <summary>
            /// The Samurai opens this exchange, yet the point of view passed from Script is still
            /// "Yuzu". The speaker and the point of view are set independently.
            /// </summary>
            [Localizable(false, null)]
            [LocMetadata("Character", "Samurai", true)]
            public static string LineID1 =
                "You return, pelteno!";

            [Localizable(false, null)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID2 =
                "Yeah, I have a little time. Are you ready to let me help you?";

            [Localizable(false, null)]
            [LocMetadata("Character", "Samurai", true)]
            public static string LineID3 =
                "First I wish to know why it is that you are so busy.";

            [Localizable(false, null)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID4 =
                "That’s great! Most people don’t seem to want to hear about it.";

            [Localizable(false, null)]
            [LocMetadata("Character", "Samurai", true)]
            public static string LineID5 =
                "That does not bode well.";

            [Localizable(false, null)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID6 =
                "So, my childhood friend Kiri kidnapped my sort of girlfriend Akko out of jealousy….";

            [Localizable(false, null)]
            [LocMetadata("Character", "Samurai", true)]
            public static string LineID7 =
                "There is no sort of. Either she is your girlfriend, or she isn’t! It is not complicated!";

            [Localizable(false, null)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID8 =
                "It is complicated, though!";

            [Localizable(false, null)]
            [LocMetadata("Character", "Samurai", true)]
            public static string LineID9 =
                "I find myself growing weary for more than one reason. We will speak of my unfinished business when you return.";

            /// <summary>
            /// Adds the nine lines in LineID order, alternating Samurai and Yuzu, with the Samurai
            /// first and last. Each entry repeats the speaker named in the field's LocMetadata.
            /// Each fetches voice-over by a literal key of the form
            /// "RalsaFen.Scenes.MainScript.YuzutalkstotheSamuraiaftertheWaterWorld+Sequence1.LineIDn".
            /// Adding a line means a new field, a new Add call here and a key in that same form.
            /// </summary>
            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, "Samurai", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstotheSamuraiaftertheWaterWorld+Sequence1.LineID1")));
                lines.Add(new DialogInfo(LineID2, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstotheSamuraiaftertheWaterWorld+Sequence1.LineID2")));
                lines.Add(new DialogInfo(LineID3, "Samurai", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstotheSamuraiaftertheWaterWorld+Sequence1.LineID3")));
                lines.Add(new DialogInfo(LineID4, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstotheSamuraiaftertheWaterWorld+Sequence1.LineID4")));
                lines.Add(new DialogInfo(LineID5, "Samurai", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstotheSamuraiaftertheWaterWorld+Sequence1.LineID5")));
                lines.Add(new DialogInfo(LineID6, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstotheSamuraiaftertheWaterWorld+Sequence1.LineID6")));
                lines.Add(new DialogInfo(LineID7, "Samurai", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstotheSamuraiaftertheWaterWorld+Sequence1.LineID7")));
                lines.Add(new DialogInfo(LineID8, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstotheSamuraiaftertheWaterWorld+Sequence1.LineID8")));
                lines.Add(new DialogInfo(LineID9, "Samurai", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstotheSamuraiaftertheWaterWorld+Sequence1.LineID9")));
            }
        }
    }
}
