/*
 * Stages Kiri's meeting with the ice guardian on map "4-8". The scene requires Kiri as player and
 * forces the default player sprite. Setup lines the two up on one row, removes the active layer
 * "Platform4", pacifies and activates the guardian without AI, hides Kiri's minion and starts her
 * theme music. Script plays a nine-line exchange that alternates speakers, starting with the
 * guardian, and OnFinish calls EnterCurrentLevel.
 */
using System.Collections.Generic;

using Franca.Localization;

using RalsaFen.Entities;
using RalsaFen.Dialogue;

namespace RalsaFen.Scenes.MainScript
{
    [SceneProperties(ForceDefaultPlayerSprite = true)]
    public class KiriarrivesattheIceGuardian : Scene
    {
        public override string MapFile { get { return "4-8"; } }

        /// <summary>
        /// Returning a value instead of null restricts the scene to Kiri.
        /// </summary>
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
            Entity iceMaiden = Character.GetEntity("IceGuardian");

            kiri.X = 14;
            iceMaiden.X = 18;
            // The guardian takes Kiri's current Y, so both stand on one row. Only X is fixed, at
            // 14 and 18.
            iceMaiden.Y = kiri.Y;

            // Takes the layer named "Platform4" out of the loaded map's active layers during
            // Setup. The layer is selected by that name.
            Map.RemoveActiveLayer("Platform4");

            // Pacify is reached only through IPacifiable. If the entity does not implement it, the
            // call is skipped, but Activate and SetAI(null) still run.
            var pacifiable = iceMaiden as IPacifiable;
            if (pacifiable != null)
                pacifiable.Pacify();

            iceMaiden.Activate();
            // With its AI set to null after activation, the guardian has no AI assigned during the
            // dialogue.
            iceMaiden.SetAI(null);

            // The minion is hidden only for the concrete Kiri entity type; a different entity type
            // skips this step.
            var k = kiri as RalsaFen.Entities.Kiri;
            if (k != null)
                k.Minion.Visible = false;

            PlayMusic(AssetType.MusThemeKiri);
        }

        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 056, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored)
            {
            }

            [LocMetadata("Character", "Ice", true)]
            [Localizable(false)] public static string LineID1 = "Hello, Lady Kiri. I’ve been so looking forward to meeting you.";
            [LocMetadata("Character", "Kiri", true)]
            [Localizable(false)] public static string LineID2 = "You have?";
            [LocMetadata("Character", "Ice", true)]
            [Localizable(false)] public static string LineID3 = "Yes. The only thing that travels faster than a pelteno are rumors, after all.";
            [LocMetadata("Character", "Kiri", true)]
            [Localizable(false)] public static string LineID4 = "That’s true. I suppose that you know why I’m here, then?";
            [LocMetadata("Character", "Ice", true)]
            [Localizable(false)] public static string LineID5 = "To battle me for the elemental key that I guard?";
            [LocMetadata("Character", "Kiri", true)]
            [Localizable(false)] public static string LineID6 = "I would prefer to just take the key and be on my way.";
            [LocMetadata("Character", "Ice", true)]
            [Localizable(false)] public static string LineID7 = "So I have heard, but there are rules that cannot be broken, not even for someone as lovely as you.";
            [LocMetadata("Character", "Kiri", true)]
            [Localizable(false)] public static string LineID8 = "Umm.. right, so we fight, then?";
            [LocMetadata("Character", "Ice", true)]
            [Localizable(false)] public static string LineID9 = "Oh, yes, Lady Kiri! I look forward to seeing if you are as skilled as you are beautiful.";

            /// <summary>
            /// The nine lines are added in order, with Ice on odd IDs and Kiri on even ones. Each
            /// voice file key looks like
            /// "RalsaFen.Scenes.MainScript.KiriarrivesattheIceGuardian+Sequence1.LineID3".
            /// </summary>
            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, "Ice", Assets.VO.GetFile(typeof(Sequence1).FullName + "." + nameof(LineID1))));
                lines.Add(new DialogInfo(LineID2, "Kiri", Assets.VO.GetFile(typeof(Sequence1).FullName + "." + nameof(LineID2))));
                lines.Add(new DialogInfo(LineID3, "Ice", Assets.VO.GetFile(typeof(Sequence1).FullName + "." + nameof(LineID3))));
                lines.Add(new DialogInfo(LineID4, "Kiri", Assets.VO.GetFile(typeof(Sequence1).FullName + "." + nameof(LineID4))));
                lines.Add(new DialogInfo(LineID5, "Ice", Assets.VO.GetFile(typeof(Sequence1).FullName + "." + nameof(LineID5))));
                lines.Add(new DialogInfo(LineID6, "Kiri", Assets.VO.GetFile(typeof(Sequence1).FullName + "." + nameof(LineID6))));
                lines.Add(new DialogInfo(LineID7, "Ice", Assets.VO.GetFile(typeof(Sequence1).FullName + "." + nameof(LineID7))));
                lines.Add(new DialogInfo(LineID8, "Kiri", Assets.VO.GetFile(typeof(Sequence1).FullName + "." + nameof(LineID8))));
                lines.Add(new DialogInfo(LineID9, "Ice", Assets.VO.GetFile(typeof(Sequence1).FullName + "." + nameof(LineID9))));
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
