using System.Collections.Generic;
using Franca;
using Franca.Localization;
using RalsaFen.Dialogue;
using RalsaFen.Entities;
using RalsaFen.Sprites;

namespace RalsaFen.Scenes.MainScript
{
    /// <summary>
    /// The default player sprite is forced so Yuzu looks the same in every playthrough of this
    /// cutscene.
    /// </summary>
    [SceneProperties(ForceDefaultPlayerSprite = true)]
    public class YuzuarrivesattheAirGuardian : Scene
    {
        public override string MapFile => "5-8";

        public override PlayerType? RequiredPlayer { get; } = PlayerType.Yuzu;

        public override void Setup()
        {
            Entity yuzu = Yuzu.GetEntity();
            // The null-forgiving operator assumes the map file always places an entity named
            // AirGuardian; otherwise Setup throws.
            Entity airGuardian = Character.GetEntity("AirGuardian")!;

            // These fixed X positions put Yuzu four units left of the guardian so that both stand
            // in frame for the dialogue.
            yuzu.X = 14;
            airGuardian.X = 18;

            (airGuardian as IPacifiable)?.Pacify();

            // The guardian is activated before its AI is cleared and an emote pose is set, so it
            // stands idle and visible without attacking during the talk.
            airGuardian.Activate();
            airGuardian.SetAI(null);
            airGuardian.AnimOverride = AnimType.Emote13;

            PlayMusic(AssetType.MusThemeYuzu);
        }

        public override IEnumerable<ISceneAction> Script()
        {
            // Air: Are you here to duel me like that other pelteno?
            // Yuzu: Aww, she beat me here, again?
            // Air: The other pelteno? Yes. She was in quite a hurry.
            // Yuzu: Oh. I’m sorry. She hasn’t been herself lately. She kidnapped my friend Akko, even.
            // Air: That is not what she claimed, but perhaps she was less than truthful. There are unsettling rumors...
            // Yuzu: I guess so. Do we have to duel before I get attuned?
            // Air: Of course! Are you ready?
            // Yuzu: I was born ready!
            yield return Dialogue(new Sequence1("Yuzu", false));
        }

        /// <summary>
        /// The boss fight itself is the current level, entered once the dialogue ends.
        /// </summary>
        protected override void OnFinish() => EnterCurrentLevel();

        [LocalizableClassOrderAttribute("RalsaFen.Scenes.MainScript Scene 041, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            [LocMetadata("Character", "Air"), Localizable(false)]
            public static string LineID1 = "Are you here to duel me like that other pelteno?";
            [LocMetadata("Character", "Yuzu"), Localizable(false)]
            public static string LineID2 = "Aww, she beat me here, again?";
            [LocMetadata("Character", "Air"), Localizable(false)]
            public static string LineID3 = "The other pelteno? Yes. She was in quite a hurry.";
            [LocMetadata("Character", "Yuzu"), Localizable(false)]
            public static string LineID4 = "Oh. I’m sorry. She hasn’t been herself lately. She kidnapped my friend Akko, even.";
            [LocMetadata("Character", "Air"), Localizable(false)]
            public static string LineID5 = "That is not what she claimed, but perhaps she was less than truthful. There are unsettling rumors...";
            [LocMetadata("Character", "Yuzu"), Localizable(false)]
            public static string LineID6 = "I guess so. Do we have to duel before I get attuned?";
            [LocMetadata("Character", "Air"), Localizable(false)]
            public static string LineID7 = "Of course! Are you ready?";
            [LocMetadata("Character", "Yuzu"), Localizable(false)]
            public static string LineID8 = "I was born ready!";
            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }

            /// <summary>
            /// Air and Yuzu alternate lines, and the speaker strings must match the LocMetadata
            /// characters.
            /// </summary>
            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new(LineID1, "Air", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzuarrivesattheAirGuardian+Sequence1.LineID1")));
                lines.Add(new(LineID2, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzuarrivesattheAirGuardian+Sequence1.LineID2")));
                lines.Add(new(LineID3, "Air", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzuarrivesattheAirGuardian+Sequence1.LineID3")));
                lines.Add(new(LineID4, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzuarrivesattheAirGuardian+Sequence1.LineID4")));
                lines.Add(new(LineID5, "Air", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzuarrivesattheAirGuardian+Sequence1.LineID5")));
                lines.Add(new(LineID6, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzuarrivesattheAirGuardian+Sequence1.LineID6")));
                lines.Add(new(LineID7, "Air", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzuarrivesattheAirGuardian+Sequence1.LineID7")));
                lines.Add(new(LineID8, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzuarrivesattheAirGuardian+Sequence1.LineID8")));
            }
        }
    }
}
