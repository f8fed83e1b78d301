/*
 * Stages Kiri's arrival before the Air Guardian on map "5-8", with Kiri as the required player.
 * Setup puts Kiri at X 6 facing left and the guardian at X 20, active, without AI and held in a
 * fixed animation. Script plays Kiri talking to herself, walks her five units right and then plays
 * her exchange with the guardian. OnFinish enters the current level.
 */
using System.Collections.Generic;
using RalsaFen.Dialogue;
using RalsaFen.Entities;
namespace RalsaFen.Scenes.MainScript
{
    using Localization = Franca.Localization;

    [SceneProperties(ForceDefaultPlayerSprite = true)]
    public class KiriarrivesattheAirGuardian : Scene
    {
        public override string MapFile { get { return "5-8"; } }
        public override PlayerType? RequiredPlayer { get { return PlayerType.Kiri; } }

        public override void Setup()
        {
            Entity kiri = Kiri.GetEntity();
            Entity air = Character.GetEntity("AirGuardian", true);
            // Kiri starts facing left, away from the guardian 14 units to her right, and turns
            // only when the walk in Script passes Direction.Right.
            kiri.X = 6;
            kiri.Face(Direction.Left);
            air.X = 20;
            (air as IPacifiable)?.Pacify();
            air.Activate();
            air.SetAI(null);
            // The override keeps the guardian in Emote13 while it has no AI.
            air.AnimOverride = Sprites.AnimType.Emote13;
            // The minion is hidden only when the player entity really is a Kiri.
            Kiri k = kiri as Kiri;
            if (k != null)
                k.Minion.Visible = false;
            PlayMusic(AssetType.MusThemeKiri);
        }

        public override IEnumerable<ISceneAction> Script()
        {
            // Kiri is fetched again because Setup's local is out of scope here.
            Entity kiri = Kiri.GetEntity();
            yield return this.Dialogue(new Sequence1("Kiri")); // Scene 059, Sequence 01
            // A move of five units takes her from X 6 to X 11, nine units short of the guardian at
            // X 20, and Direction.Right turns her toward it.
            yield return MoveEntityTo(kiri, kiri.X + 5, Direction.Right, 1.2);
            yield return this.Dialogue(new Sequence2("Kiri")); // Scene 059, Sequence 02
        }

        protected override void OnFinish()
        {
            EnterCurrentLevel();
        }


        #region Dialogue Sequences

        #region Scene 059, Sequence 01
        /// <summary>
        /// The order string links this class to scene 059, sequence 01.
        /// </summary>
        [Localization.LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 059, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            [Localization.Localizable(false), Localization.LocMetadata("Character", "Kiri", true)]
            public static string LineID1 = "Okay, Kiri. This is easy, just be polite, but not so polite that they want to flirt with you.";
            [Localization.Localizable(false), Localization.LocMetadata("Character", "Kiri", true)]
            public static string LineID2 = "Just like Akko said.";
            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }
            /// <summary>
            /// Kiri speaks both lines of this sequence, matching the Character metadata on each
            /// field.
            /// </summary>
            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiriarrivesattheAirGuardian+Sequence1.LineID1")));
                lines.Add(new DialogInfo(LineID2, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiriarrivesattheAirGuardian+Sequence1.LineID2")));
            }
        }
        #endregion
        #region Scene 059, Sequence 02
        /// <summary>
        /// The order string links this class to scene 059, sequence 02.
        /// </summary>
        [Localization.LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 059, Sequence 02")]
        public class Sequence2 : DialogSequence
        {
            [Localization.Localizable(false), Localization.LocMetadata("Character", "Kiri", true)]
            public static string LineID1 = "Hello. I’m Kiri, and I would appreciate it if you could give me the elemental key.";
            [Localization.Localizable(false), Localization.LocMetadata("Character", "Air", true)]
            public static string LineID2 = "And why do you want the key, young pelteno?";
            [Localization.Localizable(false), Localization.LocMetadata("Character", "Kiri", true)]
            public static string LineID3 = "I need it to unlock the elemental prison to rescue this girl caught inside, so I’m kind of in a hurry.";
            [Localization.Localizable(false), Localization.LocMetadata("Character", "Air", true)]
            public static string LineID4 = "Worthy though your goal may be, you still must duel me for it.";
            [Localization.Localizable(false), Localization.LocMetadata("Character", "Kiri", true)]
            public static string LineID5 = "I suspected that would be the case. Are you ready?";
            [Localization.Localizable(false), Localization.LocMetadata("Character", "Air", true)]
            public static string LineID6 = "I am always ready for battle!";
            [Localization.Localizable(false), Localization.LocMetadata("Character", "Kiri", true)]
            public static string LineID7 = "Let’s do this, then!";
            public Sequence2(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }
            /// <summary>
            /// The seven lines alternate between Kiri and Air, starting and ending with Kiri. The
            /// "Air" speaker name here must match the Character metadata on the guardian's fields.
            /// </summary>
            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiriarrivesattheAirGuardian+Sequence2.LineID1")));
                lines.Add(new DialogInfo(LineID2, "Air", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiriarrivesattheAirGuardian+Sequence2.LineID2")));
                lines.Add(new DialogInfo(LineID3, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiriarrivesattheAirGuardian+Sequence2.LineID3")));
                lines.Add(new DialogInfo(LineID4, "Air", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiriarrivesattheAirGuardian+Sequence2.LineID4")));
                lines.Add(new DialogInfo(LineID5, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiriarrivesattheAirGuardian+Sequence2.LineID5")));
                lines.Add(new DialogInfo(LineID6, "Air", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiriarrivesattheAirGuardian+Sequence2.LineID6")));
                lines.Add(new DialogInfo(LineID7, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiriarrivesattheAirGuardian+Sequence2.LineID7")));
            }
        }
        #endregion

        #endregion

    }
}
