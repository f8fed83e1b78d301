/*
 * Stages Kiri's meeting with the fire guardian on map "6-8". The scene requires Kiri as player and
 * forces the default player sprite. Setup places Kiri and the guardian, pacifies and activates the
 * guardian with no AI, hides Kiri's minion and starts her theme. Script is a single seven-line
 * exchange, and OnFinish calls EnterCurrentLevel.
 */
using System.Collections.Generic;

using Franca.Localization;

using RalsaFen.Entities;
using RalsaFen.Dialogue;

namespace RalsaFen.Scenes.MainScript
{
    [SceneProperties(ForceDefaultPlayerSprite = true)]
    public class KiriarrivesattheFireGuardian : Scene
    {
        public override string MapFile { get { return "6-8"; } }

        /// <summary>
        /// The property is nullable; returning Kiri rather than null ties the scene to her as
        /// player.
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
            Entity firelord = Character.GetEntity("FireGuardian");

            // The fixed X positions put the two four units apart, 14 and 18, with Kiri at the
            // lower X. Y is left as found.
            kiri.X = 14;
            firelord.X = 18;

            // The cast is needed because Pacify lives on IPacifiable. An entity that does not
            // implement it skips the call and is still activated below.
            var pacifiable = firelord as IPacifiable;
            if (pacifiable != null)
                pacifiable.Pacify();

            firelord.Activate();
            // Clearing the AI after Activate leaves the guardian active but with no AI assigned
            // while the dialogue plays.
            firelord.SetAI(null);

            // The minion is hidden only when the entity is the concrete Kiri entity class; any
            // other type skips this step.
            var k = kiri as RalsaFen.Entities.Kiri;
            if (k != null)
                k.Minion.Visible = false;

            PlayMusic(AssetType.MusThemeKiri);
        }

        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 062, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored)
            {
            }

            [LocMetadata("Character", "Fire", true)]
            [Localizable(false)] public static string LineID1 = "You are here to challenge me for the final elemental key, I assume?";
            [LocMetadata("Character", "Kiri", true)]
            [Localizable(false)] public static string LineID2 = "I am, yes.";
            [LocMetadata("Character", "Fire", true)]
            [Localizable(false)] public static string LineID3 = "You will not find me so easy to defeat as the others.";
            [LocMetadata("Character", "Kiri", true)]
            [Localizable(false)] public static string LineID4 = "Then it’s good that I’ve honed my skills on this journey, because I won’t fail Akko.";
            [LocMetadata("Character", "Fire", true)]
            [Localizable(false)] public static string LineID5 = "It’s about the girl then, not your tarnished reputation.";
            [LocMetadata("Character", "Kiri", true)]
            [Localizable(false)] public static string LineID6 = "That’s right. When you care enough about someone, you can accomplish almost anything.";
            [LocMetadata("Character", "Fire", true)]
            [Localizable(false)] public static string LineID7 = "Then I suppose that we shall see if you really care enough about this Akko. Ready yourself!";

            /// <summary>
            /// Speakers alternate Fire and Kiri from LineID1 to LineID7. Each voice key is built
            /// from the nested type's full name and the field name.
            /// </summary>
            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, "Fire", Assets.VO.GetFile(typeof(Sequence1).FullName + "." + nameof(LineID1))));
                lines.Add(new DialogInfo(LineID2, "Kiri", Assets.VO.GetFile(typeof(Sequence1).FullName + "." + nameof(LineID2))));
                lines.Add(new DialogInfo(LineID3, "Fire", Assets.VO.GetFile(typeof(Sequence1).FullName + "." + nameof(LineID3))));
                lines.Add(new DialogInfo(LineID4, "Kiri", Assets.VO.GetFile(typeof(Sequence1).FullName + "." + nameof(LineID4))));
                lines.Add(new DialogInfo(LineID5, "Fire", Assets.VO.GetFile(typeof(Sequence1).FullName + "." + nameof(LineID5))));
                lines.Add(new DialogInfo(LineID6, "Kiri", Assets.VO.GetFile(typeof(Sequence1).FullName + "." + nameof(LineID6))));
                lines.Add(new DialogInfo(LineID7, "Fire", Assets.VO.GetFile(typeof(Sequence1).FullName + "." + nameof(LineID7))));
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
