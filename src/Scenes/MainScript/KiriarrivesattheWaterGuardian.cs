/*
 * Stages Kiri's meeting with the water guardian on map "3-8". The scene requires Kiri and forces
 * the default player sprite. Setup positions both characters, pacifies and activates the guardian
 * with no AI, hides Kiri's minion, then locks the camera centred between them and starts her
 * theme. Script plays a five-line exchange opened by Kiri, and OnFinish calls EnterCurrentLevel.
 */
using System;
using System.Collections.Generic;

using Franca;
using Franca.Localization;

using RalsaFen.Entities;
using RalsaFen.Dialogue;

namespace RalsaFen.Scenes.MainScript
{
    [SceneProperties(ForceDefaultPlayerSprite = true)]
    public class KiriarrivesattheWaterGuardian : Scene
    {
        public override string MapFile { get { return "3-8"; } }

        public override PlayerType? RequiredPlayer
        {
            get
            {
                return PlayerType.Kiri;
            }
        }

        public override void Setup()
        {
            Entity kiri = Kiri.GetEntity();

            Entity waterLord = Character.GetEntity("WaterGuardian");

            // Only X is set, 14 for Kiri and 18 for the guardian. Their Y values stay as found and
            // feed the camera midpoint below.
            kiri.X = 14;
            waterLord.X = 18;

            // The IPacifiable cast lets entities that cannot be pacified pass through; Activate
            // and SetAI(null) run either way.
            var pacifiable = waterLord as IPacifiable;
            if (pacifiable != null)
                pacifiable.Pacify();

            waterLord.Activate();
            waterLord.SetAI(null);


            // Hides the minion only when the entity is the concrete Kiri class.
            var k = kiri as RalsaFen.Entities.Kiri;
            if (k != null)
                k.Minion.Visible = false;

            // Takes the midpoint of the two positions in tiles, then reduces Y by 3. With both at
            // Y 10, Kiri at X 14 and the guardian at X 18 give (16, 7).
            var camPos = (kiri.Position + waterLord.Position) / 2;
            camPos = new Vector2(camPos.X, camPos.Y - 3);
            // Scaling by Core.TileSize must come after the offset, since the 3 is counted in
            // tiles, not pixels.
            camPos *= Core.TileSize; // tiles to pixels
            // Lock is called before CenterOn. Passing TimeSpan.Zero gives the centring move no
            // duration.
            Camera.Lock();
            Camera.CenterOn(camPos, TimeSpan.Zero);

            PlayMusic(AssetType.MusThemeKiri);
        }

        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 053, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored)
            {
            }

            [LocMetadata("Character", "Kiri", true)]
            [Localizable(false)] public static string LineID1 = "I’m here for the elemental key!";
            [LocMetadata("Character", "Water", true)]
            [Localizable(false)] public static string LineID2 = "You wish to duel me, girl?";
            [LocMetadata("Character", "Kiri", true)]
            [Localizable(false)] public static string LineID3 = "I just need the key, I don't care about some duel. Please. I’m in a hurry.";
            [LocMetadata("Character", "Water", true)]
            [Localizable(false)] public static string LineID4 = "Ah, but I do care about the duel, so if you want the key, you will have to fight me!";
            [LocMetadata("Character", "Kiri", true)]
            [Localizable(false)] public static string LineID5 = "Fine! I guess we fight then.";

            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, "Kiri", Assets.VO.GetFile(typeof(Sequence1).FullName + "." + nameof(LineID1))));
                lines.Add(new DialogInfo(LineID2, "Water", Assets.VO.GetFile(typeof(Sequence1).FullName + "." + nameof(LineID2))));
                lines.Add(new DialogInfo(LineID3, "Kiri", Assets.VO.GetFile(typeof(Sequence1).FullName + "." + nameof(LineID3))));
                lines.Add(new DialogInfo(LineID4, "Water", Assets.VO.GetFile(typeof(Sequence1).FullName + "." + nameof(LineID4))));
                lines.Add(new DialogInfo(LineID5, "Kiri", Assets.VO.GetFile(typeof(Sequence1).FullName + "." + nameof(LineID5))));
            }
        }

        public override IEnumerable<ISceneAction> Script()
        {
            yield return Dialogue(new Sequence1("Kiri"));
        }

        protected override void OnFinish()
        {
            EnterCurrentLevel();
        }
    }
}
