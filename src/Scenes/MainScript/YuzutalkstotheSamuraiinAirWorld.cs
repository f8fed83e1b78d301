/*
 * Plays the Samurai conversation in the air world, scene 040, in the same three steps as the other
 * Samurai scenes. First come the actions from SamuraiChat.StartCutscene, then one ten-line
 * dialogue from Yuzu's point of view, then SamuraiChat.EndCutscene's actions. The nested Sequence1
 * supplies the lines, and FillLines pairs each with its speaker and voice-over key. No OnFinish is
 * overridden here, so this scene records no flag of its own.
 */
using Franca.Localization;
using RalsaFen.Dialogue;
using System.Collections.Generic;

namespace RalsaFen.Scenes.MainScript
{
	/// <summary>
	/// Scene_40
	/// </summary>
	public class YuzutalkstotheSamuraiinAirWorld : Scene
	{
        /// <summary>
        /// Each foreach re-yields the helper's actions in turn, so the dialogue plays only after
        /// every start action and before any end action.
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
        /// Scene 040, sequence 01, matching the Scene_40 summary. The other Samurai scenes use the
        /// same key form with their own scene numbers.
        /// </summary>
        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 040, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored)
            {
            }

            [Localizable(false, null)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID1 =
                "I’m back! I asked the village elder about your son, and he knew all about him.";

            [Localizable(false, null)]
            [LocMetadata("Character", "Samurai", true)]
            public static string LineID2 =
                "You did? Is he happy?";

            [Localizable(false, null)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID3 =
                "He is! He lives in town with his husband.";

            [Localizable(false, null)]
            [LocMetadata("Character", "Samurai", true)]
            public static string LineID4 =
                "Who is his husband?";

            [Localizable(false, null)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID5 =
                "He’s a raccoon man named Ren. The two of them run the arcade together.";

            [Localizable(false, null)]
            [LocMetadata("Character", "Samurai", true)]
            public static string LineID6 =
                "A raccoon man?";

            [Localizable(false, null)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID7 =
                "Yeah. There are a lot of beastkin in the village. It took them in when the war made them refugees.";

            [Localizable(false, null)]
            [LocMetadata("Character", "Samurai", true)]
            public static string LineID8 =
                "Thank you for telling me about my son, but I grow weary once more.";

            /// <summary>
            /// This line breaks off with an ellipsis and LineID10 finishes it, so the two must stay
            /// adjacent and in this order in FillLines.
            /// </summary>
            [Localizable(false, null)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID9 =
                "Sure. I’ll be back in…";

            [Localizable(false, null)]
            [LocMetadata("Character", "Samurai", true)]
            public static string LineID10 =
                "Two shakes of a tail. Yes. I know.";

            /// <summary>
            /// Ten entries alternating Yuzu and Samurai, with Yuzu first and the Samurai last. Each
            /// speaker argument repeats the field's LocMetadata character. Each voice-over key is
            /// the literal name
            /// "RalsaFen.Scenes.MainScript.YuzutalkstotheSamuraiinAirWorld+Sequence1" followed by
            /// "." and the field name.
            /// </summary>
            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstotheSamuraiinAirWorld+Sequence1.LineID1")));
                lines.Add(new DialogInfo(LineID2, "Samurai", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstotheSamuraiinAirWorld+Sequence1.LineID2")));
                lines.Add(new DialogInfo(LineID3, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstotheSamuraiinAirWorld+Sequence1.LineID3")));
                lines.Add(new DialogInfo(LineID4, "Samurai", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstotheSamuraiinAirWorld+Sequence1.LineID4")));
                lines.Add(new DialogInfo(LineID5, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstotheSamuraiinAirWorld+Sequence1.LineID5")));
                lines.Add(new DialogInfo(LineID6, "Samurai", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstotheSamuraiinAirWorld+Sequence1.LineID6")));
                lines.Add(new DialogInfo(LineID7, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstotheSamuraiinAirWorld+Sequence1.LineID7")));
                lines.Add(new DialogInfo(LineID8, "Samurai", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstotheSamuraiinAirWorld+Sequence1.LineID8")));
                lines.Add(new DialogInfo(LineID9, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstotheSamuraiinAirWorld+Sequence1.LineID9")));
                // The Samurai's completion of LineID9 is the final entry, so the list ends on his
                // line.
                lines.Add(new DialogInfo(LineID10, "Samurai", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstotheSamuraiinAirWorld+Sequence1.LineID10")));
            }
        }
    }
}
