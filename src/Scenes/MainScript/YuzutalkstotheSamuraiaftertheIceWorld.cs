/*
 * Plays Yuzu's return visit to the Samurai. Script wraps one five-line dialogue between the
 * actions from SamuraiChat.StartCutscene and SamuraiChat.EndCutscene, passing each action through
 * unchanged. When the scene finishes, OnFinish records the flag "Yuzu seeking Kyo for samurai" in
 * the game state.
 */
using Franca.Localization;
using RalsaFen.Dialogue;
using System.Collections.Generic;

namespace RalsaFen.Scenes.MainScript
{
	/// <summary>
	/// Scene_36
	/// </summary>
	public class YuzutalkstotheSamuraiaftertheIceWorld : Scene
	{
        /// <summary>
        /// Every start action is yielded before the dialogue and every end action after it.
        /// SeenBefore is handed to StartCutscene as it stands.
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

        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 036, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored)
            {
            }

            [Localizable(false, null)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID1 =
                "Hey Mister Samurai! I’m back!";

            [Localizable(false, null)]
            [LocMetadata("Character", "Samurai", true)]
            public static string LineID2 =
                "Yes. Are you here to make good on your offer?";

            [Localizable(false, null)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID3 =
                "To help you? Yeah, that’s why I’m here. What sort of unfinished business do you have, anyhow?";

            [Localizable(false, null)]
            [LocMetadata("Character", "Samurai", true)]
            public static string LineID4 =
                "When I went off to war, my wife was pregnant. So I never got to see my son, Kyo, or tell him that I loved him.";

            [Localizable(false, null)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID5 =
                "That’s so sad. I’ll try and find him for you! I’ll be back in two shakes of a tail!";

            /// <summary>
            /// The lines alternate between Yuzu and the Samurai, starting with Yuzu. The speaker
            /// given for each must match that field's LocMetadata character. Each voice-over key is
            /// the literal nested-type name plus "." and the field name.
            /// </summary>
            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstotheSamuraiaftertheIceWorld+Sequence1.LineID1")));
                lines.Add(new DialogInfo(LineID2, "Samurai", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstotheSamuraiaftertheIceWorld+Sequence1.LineID2")));
                lines.Add(new DialogInfo(LineID3, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstotheSamuraiaftertheIceWorld+Sequence1.LineID3")));
                lines.Add(new DialogInfo(LineID4, "Samurai", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstotheSamuraiaftertheIceWorld+Sequence1.LineID4")));
                lines.Add(new DialogInfo(LineID5, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstotheSamuraiaftertheIceWorld+Sequence1.LineID5")));
            }
        }

        protected override void OnFinish()
        {
            // The null-conditional check skips the flag when there is no game state or it has no
            // Flags collection, so finishing then records nothing instead of throwing. The flag is
            // a plain string, so any check for it elsewhere has to spell it identically.
            if (Core.GameState?.Flags != null)
                Core.GameState.Flags.Add("Yuzu seeking Kyo for samurai");
        }
    }
}
