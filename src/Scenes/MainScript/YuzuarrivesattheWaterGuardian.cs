/*
 * Sets up Yuzu's talk with the WaterGuardian on map "3-8" before their fight. Setup places both at
 * fixed X positions and pacifies and activates the guardian with a null AI. It then locks the
 * camera and snaps it at once to a point between them, offset by 3 in Y, and starts Yuzu's theme.
 * Script looks the same entities up again, yields a camera move to that point, then one dialogue.
 * OnFinish enters the current level.
 */
using System;
using System.Collections.Generic;
using Franca;
using Franca.Localization;
using RalsaFen.Dialogue;
using RalsaFen.Entities;

namespace RalsaFen.Scenes.MainScript
{
    [SceneProperties(ForceDefaultPlayerSprite = true)]
    public class YuzuarrivesattheWaterGuardian : Scene
    {
        public override string MapFile => "3-8";

        public override PlayerType? RequiredPlayer { get; } = PlayerType.Yuzu;

        public override void Setup()
        {
            // The "!" only silences the null warning. The map must contain an entity named
            // "WaterGuardian".
            Entity yuzu = Yuzu.GetEntity(), water = Character.GetEntity("WaterGuardian")!;

            // Four tiles apart: Yuzu at 14, the guardian at 18.
            yuzu.X = 14;
            water.X = 18;

            (water as IPacifiable)?.Pacify();

            water.Activate();
            water.SetAI(null);

            // Averages the two positions and takes 3 off Y. With both on the same row y, the
            // result is (16, y - 3).
            Vector2 center = (yuzu.Position + water.Position) / 2 - new Vector2(0, 3);
            // Scales the tile point by Core.TileSize before handing it to the camera. Script later
            // passes the unscaled point to MoveCamera.
            center *= Core.TileSize;
            // Locks the camera, then centers it with a zero duration, so it jumps there with no
            // pan.
            Camera.Lock();
            Camera.CenterOn(center, TimeSpan.Zero);

            PlayMusic(AssetType.MusThemeYuzu);
        }

        public override IEnumerable<ISceneAction> Script()
        {
            // Looked up afresh because Setup keeps no fields.
            Entity yuzu = Yuzu.GetEntity(), water = Character.GetEntity("WaterGuardian")!;

            // Recomputes the same midpoint from the current positions. If nothing moved since
            // Setup, it equals Setup's center before scaling.
            yield return MoveCamera((yuzu.Position + water.Position) / 2 - new Vector2(0, 3));
            // Yuzu: Hello, Musashi, how are you today?
            // Water: Better now that another pelteno is here to duel me.
            // Yuzu: Huh?
            // Water: You are here to duel me for the elemental attunement, are you not?
            // Yuzu: Yeah, I guess I am. Did you want to talk first?
            // Water: No. I simply wish to fight, girl. Prepare yourself!
            yield return Dialogue(new Sequence1("Yuzu", false));
        }

        /// <summary>
        /// EnterCurrentLevel decides where play goes once the talk ends.
        /// </summary>
        protected override void OnFinish() => EnterCurrentLevel();

        [LocalizableClassOrderAttribute("RalsaFen.Scenes.MainScript Scene 034, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            [LocMetadata("Character", "Yuzu"), Localizable(false)]
            public static string LineID1 = "Hello, Musashi, how are you today?";
            [LocMetadata("Character", "Water"), Localizable(false)]
            public static string LineID2 = "Better now that another pelteno is here to duel me.";
            [LocMetadata("Character", "Yuzu"), Localizable(false)]
            public static string LineID3 = "Huh?";
            [LocMetadata("Character", "Water"), Localizable(false)]
            public static string LineID4 = "You are here to duel me for the elemental attunement, are you not?";
            /// <summary>
            /// The blank line below does not matter: the attribute still applies to LineID5.
            /// </summary>
            [LocMetadata("Character", "Yuzu"), Localizable(false)]

            public static string LineID5 = "Yeah, I guess I am. Did you want to talk first?";
            [LocMetadata("Character", "Water"), Localizable(false)]
            public static string LineID6 = "No. I simply wish to fight, girl. Prepare yourself!";
            /// <summary>
            /// Script passes "Yuzu" and false.
            /// </summary>
            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }
            /// <summary>
            /// The six lines alternate Yuzu and Water, starting with Yuzu. Each voice key spells
            /// out this class path and the field name.
            /// </summary>
            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new(LineID1, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzuarrivesattheWaterGuardian+Sequence1.LineID1")));
                lines.Add(new(LineID2, "Water", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzuarrivesattheWaterGuardian+Sequence1.LineID2")));
                lines.Add(new(LineID3, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzuarrivesattheWaterGuardian+Sequence1.LineID3")));
                lines.Add(new(LineID4, "Water", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzuarrivesattheWaterGuardian+Sequence1.LineID4")));
                lines.Add(new(LineID5, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzuarrivesattheWaterGuardian+Sequence1.LineID5")));
                lines.Add(new(LineID6, "Water", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzuarrivesattheWaterGuardian+Sequence1.LineID6")));
            }
        }
    }
}
