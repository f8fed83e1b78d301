/*
 * Stages Kiri's arrival at the Earth Guardian on map "2-8", with Kiri as the required player.
 * Setup matches the post-fight scene on the same map: Kiri and the guardian stand four units
 * apart, and the guardian is pacified where possible, activated and left without AI. Script plays
 * the guardian's greeting, an emote on Kiri and the argument that ends in a challenge. OnFinish
 * then enters the current level.
 */
using System.Collections.Generic;
using RalsaFen.Dialogue;
using RalsaFen.Entities;
namespace RalsaFen.Scenes.MainScript
{
    using Localization = Franca.Localization;

    [SceneProperties(ForceDefaultPlayerSprite = true)]
    public class KiriarrivesattheEarthGuardian : Scene
    {
        public override string MapFile { get { return "2-8"; } }
        public override PlayerType? RequiredPlayer { get { return PlayerType.Kiri; } }

        public override void Setup()
        {
            Entity kiri = Kiri.GetEntity();
            Entity earthGuardian = Character.GetEntity("EarthGuardian", true);
            // Kiri goes to X 14 and the guardian to X 18, four units apart; their Y positions keep
            // the map values.
            kiri.X = 14;
            earthGuardian.X = 18;
            (earthGuardian as IPacifiable)?.Pacify();
            earthGuardian.Activate();
            // After Activate, this call leaves the guardian active but with no AI assigned for the
            // rest of the scene.
            earthGuardian.SetAI(null);
            // When the cast to Kiri fails, the minion step is skipped instead of throwing.
            Kiri k = kiri as Kiri;
            if (k != null)
                k.Minion.Visible = false;
            PlayMusic(AssetType.MusThemeKiri);
        }

        public override IEnumerable<ISceneAction> Script()
        {
            // The POV is Kiri even though only the guardian speaks in this sequence.
            yield return this.Dialogue(new Sequence1("Kiri")); // Scene 049, Sequence 01
            // Emote is given the Kiri reference itself, with emote index 1 and 1.5. Because it is
            // yielded between the two dialogues, it is its own step in the script.
            yield return Emote(Kiri, 1, 1.5);
            yield return this.Dialogue(new Sequence2("Kiri")); // Scene 049, Sequence 02
        }

        protected override void OnFinish()
        {
            EnterCurrentLevel();
        }


        #region Dialogue Sequences

        #region Scene 049, Sequence 01
        /// <summary>
        /// The order string links this class to scene 049, sequence 01.
        /// </summary>
        [Localization.LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 049, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            [Localization.Localizable(false), Localization.LocMetadata("Character", "Earth", true)]
            public static string LineID1 = "Greetings, Noble Pelteno. Shall I perform the tea ceremony for you? I so rarely get visitors.";
            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }
            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, "Earth", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiriarrivesattheEarthGuardian+Sequence1.LineID1")));
            }
        }
        #endregion
        #region Scene 049, Sequence 02
        /// <summary>
        /// The order string links this class to scene 049, sequence 02.
        /// </summary>
        [Localization.LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 049, Sequence 02")]
        public class Sequence2 : DialogSequence
        {
            [Localization.Localizable(false), Localization.LocMetadata("Character", "Kiri", true)]
            public static string LineID1 = "Look, I get that all you guardians like to talk, but what I’m doing is important.";
            [Localization.Localizable(false), Localization.LocMetadata("Character", "Kiri", true)]
            public static string LineID2 = "Let's skip all the pointless ceremonies, and just cut to you giving me the stupid earth key.";
            [Localization.Localizable(false), Localization.LocMetadata("Character", "Earth", true)]
            public static string LineID3 = "There is no need to be so rude.";
            [Localization.Localizable(false), Localization.LocMetadata("Character", "Earth", true)]
            public static string LineID4 = "There are protocols before we duel to determine your worthiness to be granted the earth key.";
            [Localization.Localizable(false), Localization.LocMetadata("Character", "Kiri", true)]
            public static string LineID5 = "Are you going to give me the key or not?";
            [Localization.Localizable(false), Localization.LocMetadata("Character", "Earth", true)]
            public static string LineID6 = "That is not how this works.";
            [Localization.Localizable(false), Localization.LocMetadata("Character", "Kiri", true)]
            public static string LineID7 = "Fine! Then let’s get this pointless fight over with.";
            [Localization.Localizable(false), Localization.LocMetadata("Character", "Earth", true)]
            public static string LineID8 = "Your behavior is disgraceful, but very well. We will fight.";
            public Sequence2(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }
            /// <summary>
            /// The eight lines are added in speaking order. Kiri has LineID1 and LineID2 back to
            /// back, and Earth has LineID3 and LineID4, before they alternate. The "Earth" speaker
            /// string must match the Character metadata on the guardian's fields.
            /// </summary>
            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiriarrivesattheEarthGuardian+Sequence2.LineID1")));
                lines.Add(new DialogInfo(LineID2, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiriarrivesattheEarthGuardian+Sequence2.LineID2")));
                lines.Add(new DialogInfo(LineID3, "Earth", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiriarrivesattheEarthGuardian+Sequence2.LineID3")));
                lines.Add(new DialogInfo(LineID4, "Earth", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiriarrivesattheEarthGuardian+Sequence2.LineID4")));
                lines.Add(new DialogInfo(LineID5, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiriarrivesattheEarthGuardian+Sequence2.LineID5")));
                lines.Add(new DialogInfo(LineID6, "Earth", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiriarrivesattheEarthGuardian+Sequence2.LineID6")));
                lines.Add(new DialogInfo(LineID7, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiriarrivesattheEarthGuardian+Sequence2.LineID7")));
                lines.Add(new DialogInfo(LineID8, "Earth", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiriarrivesattheEarthGuardian+Sequence2.LineID8")));
            }
        }
        #endregion

        #endregion

    }
}
