/*
 * Stages the meeting between Yuzu and the Earth Guardian on map "2-8". Setup places both entities,
 * calms the guardian and starts Yuzu's theme. Script then yields a single dialogue built from the
 * nested Sequence1, which holds each spoken line as a localizable static string. In FillLines,
 * Sequence1 pairs each line with a speaker label and a voice-over file key. When the scene
 * finishes, OnFinish calls EnterCurrentLevel.
 */
using System.Collections.Generic;
using Franca.Localization;
using RalsaFen.Entities;
using RalsaFen.Dialogue;

namespace RalsaFen.Scenes.MainScript
{
    /// <summary>
    /// Scene_30
    /// </summary>
    [SceneProperties(ForceDefaultPlayerSprite = true)]
    public class YuzuarrivesattheEarthGuardian : Scene
    {
        #region MapFile Implementation

        /// <summary>
        /// The map is named by a plain string, not by a typed reference.
        /// </summary>
        public override string MapFile => "2-8";

        #endregion

        #region RequiredPlayer Implementation

        /// <summary>
        /// The nullable type lets a scene leave the player open. This one names Yuzu, in line with
        /// the Yuzu entity that Setup fetches and the "Yuzu" point of view passed to Sequence1.
        /// </summary>
        public override PlayerType? RequiredPlayer => PlayerType.Yuzu;

        #endregion

        #region Setup Implementation

        /// <summary>
        /// Both X positions are assigned outright, so wherever the entities stood before, they end
        /// up a fixed 4 units apart (18 - 14).
        /// </summary>
        public override void Setup()
        {
            Entity character = Yuzu.GetEntity();
            // The guardian is looked up by the entity id "EarthGuardian", but the dialogue labels
            // its lines "Earth". The two names are separate strings, so changing one does not
            // change the other.
            Entity earth = Character.GetEntity("EarthGuardian", true);

            character.X = 14;
            earth.X = 18;

            // Pacify is called only when the guardian implements IPacifiable. Any other entity
            // type skips this step and is still activated below.
            if (earth is IPacifiable pacifiable)
                pacifiable.Pacify();

            earth.Activate();
            // Passing null after Activate leaves the guardian with no AI set for this scene.
            earth.SetAI(null);

            PlayMusic(AssetType.MusThemeYuzu, true);
        }

        #endregion

        #region Script Implementation

        /// <summary>
        /// Yields exactly one action: the whole conversation as one Dialogue, told from Yuzu's
        /// point of view with povMirrored left at its default of false.
        /// </summary>
        public override IEnumerable<ISceneAction> Script()
        {
            yield return Dialogue(new Sequence1("Yuzu"));
        }

        #endregion

        /// <summary>
        /// This scene records no flag on finishing. It only calls EnterCurrentLevel.
        /// </summary>
        protected override void OnFinish()
        {
            EnterCurrentLevel();
        }

        #region Sequence1 Implementation
        /// <summary>
        /// The order key names scene 030, sequence 01, matching the Scene_30 summary. The Samurai
        /// scenes use the same key form with their own scene numbers.
        /// </summary>
        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 030, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored)
            {
            }

            #region LineIDs

            /// <summary>
            /// Each LineID field is the source text of one line. Its LocMetadata character ("Yuzu"
            /// here) must agree with the speaker passed for the same field in FillLines.
            /// </summary>
            [Localizable(false, null)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID1 =
                "Hi! I’m Yuzu, and I sort of need your help.";

            [Localizable(false, null)]
            [LocMetadata("Character", "Earth", true)]
            public static string LineID2 =
                "Sort of?";

            [Localizable(false, null)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID3 =
                "Okay, maybe more than sort of…";

            [Localizable(false, null)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID4 =
                "My friend Akko was kidnapped by my other friend Kiri and locked in the elemental prison.";

            [Localizable(false, null)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID5 =
                "Now I need the keys of the elements to free her.";

            [Localizable(false, null)]
            [LocMetadata("Character", "Earth", true)]
            public static string LineID6 =
                "If your friend was an angry orange pelteno, then I fear that you are too late.";

            [Localizable(false, null)]
            [LocMetadata("Character", "Earth", true)]
            public static string LineID7 =
                "She has already passed her trial and claimed the key, even if she was shockingly rude.";

            [Localizable(false, null)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID8 =
                "Oh. I’m sorry she upset you. She hasn’t been herself lately, and has been causing a lot of trouble.";

            [Localizable(false, null)]
            [LocMetadata("Character", "Earth", true)]
            public static string LineID9 =
                "That is putting it mildly.";

            [Localizable(false, null)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID10 =
                "I guess it is. My dad said that I could get the Earth Blessing from you instead of the key?";

            [Localizable(false, null)]
            [LocMetadata("Character", "Earth", true)]
            public static string LineID11 =
                "Ah. You are Yasunori’s daughter! How is he? Is that firecracker of a wife still running him ragged?";

            [Localizable(false, null)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID12 =
                "Yeah. He got promoted again, so he’s been pretty busy with work, but he’s doing well.";

            [Localizable(false, null)]
            [LocMetadata("Character", "Earth", true)]
            public static string LineID13 =
                "That's good to hear.";

            [Localizable(false, null)]
            [LocMetadata("Character", "Earth", true)]
            public static string LineID14 =
                "I will happily grant you the Earth Blessing, since you asked politely unlike that orange furred ruffian.";

            [Localizable(false, null)]
            [LocMetadata("Character", "Earth", true)]
            public static string LineID15 =
                "We just have a minor formality to complete first.";

            [Localizable(false, null)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID16 =
                "This is going to be some sort of combat test, isn’t it?";

            [Localizable(false, null)]
            [LocMetadata("Character", "Earth", true)]
            public static string LineID17 =
                "Indeed it is!";
            #endregion

            /// <summary>
            /// Builds the conversation by appending one DialogInfo per LineID, 17 in all, in the
            /// order of the Add calls. Each entry holds the line text, a speaker label and a
            /// voice-over file. Each voice-over key is the nested type's name
            /// "RalsaFen.Scenes.MainScript.YuzuarrivesattheEarthGuardian+Sequence1" plus "." and
            /// the field name. Because the keys are literal strings, renaming the class, Sequence1
            /// or a field leaves them unchanged, and they would then stop following that pattern.
            /// </summary>
            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzuarrivesattheEarthGuardian+Sequence1.LineID1")));
                lines.Add(new DialogInfo(LineID2, "Earth", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzuarrivesattheEarthGuardian+Sequence1.LineID2")));
                lines.Add(new DialogInfo(LineID3, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzuarrivesattheEarthGuardian+Sequence1.LineID3")));
                lines.Add(new DialogInfo(LineID4, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzuarrivesattheEarthGuardian+Sequence1.LineID4")));
                lines.Add(new DialogInfo(LineID5, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzuarrivesattheEarthGuardian+Sequence1.LineID5")));
                lines.Add(new DialogInfo(LineID6, "Earth", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzuarrivesattheEarthGuardian+Sequence1.LineID6")));
                lines.Add(new DialogInfo(LineID7, "Earth", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzuarrivesattheEarthGuardian+Sequence1.LineID7")));
                lines.Add(new DialogInfo(LineID8, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzuarrivesattheEarthGuardian+Sequence1.LineID8")));
                lines.Add(new DialogInfo(LineID9, "Earth", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzuarrivesattheEarthGuardian+Sequence1.LineID9")));
                lines.Add(new DialogInfo(LineID10, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzuarrivesattheEarthGuardian+Sequence1.LineID10")));
                lines.Add(new DialogInfo(LineID11, "Earth", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzuarrivesattheEarthGuardian+Sequence1.LineID11")));
                lines.Add(new DialogInfo(LineID12, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzuarrivesattheEarthGuardian+Sequence1.LineID12")));
                lines.Add(new DialogInfo(LineID13, "Earth", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzuarrivesattheEarthGuardian+Sequence1.LineID13")));
                lines.Add(new DialogInfo(LineID14, "Earth", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzuarrivesattheEarthGuardian+Sequence1.LineID14")));
                lines.Add(new DialogInfo(LineID15, "Earth", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzuarrivesattheEarthGuardian+Sequence1.LineID15")));
                lines.Add(new DialogInfo(LineID16, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzuarrivesattheEarthGuardian+Sequence1.LineID16")));
                lines.Add(new DialogInfo(LineID17, "Earth", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzuarrivesattheEarthGuardian+Sequence1.LineID17")));
            }
        }
        #endregion
    }
}
