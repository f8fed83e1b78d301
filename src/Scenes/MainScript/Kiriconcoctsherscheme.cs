/*
 * Stages Kiri sending a foxling on an errand, on map "cutscene-kiri-spring", with Kiri as required
 * player and the default sprite forced. Setup moves Kiri onto Yuzu's spot, removes Yuzu from the
 * map, spawns a Foxling five units along Kiri's X, and turns Kiri right and the foxling left.
 * Script plays a six-line exchange that starts and ends with the foxling, and OnFinish calls
 * ExitToOverworld.
 */
using System.Collections.Generic;

using Franca;
using Franca.Localization;

using RalsaFen.Entities;
using RalsaFen.Dialogue;


namespace RalsaFen.Scenes.MainScript
{
    [SceneProperties(ForceDefaultPlayerSprite = true)]
    public class Kiriconcoctsherscheme : Scene
    {
        public override string MapFile { get { return "cutscene-kiri-spring"; } }

        public override PlayerType? RequiredPlayer
        {
            get
            {
                return PlayerType.Kiri;
            }
        }

        public override void Setup()
        {
            Entity yuzu = Yuzu.GetEntity();
            Entity kiri = Kiri.GetEntity();

            // Yuzu's 3D position is copied to Kiri before Yuzu is removed from the entity list, so
            // Kiri takes its place in the scene.
            kiri.Pos3D = yuzu.Pos3D;

            yuzu.Map.Entities.Remove(yuzu);

            // The new entity gets a fresh ID from Kiri's map, a JVal.Null value and a position at
            // X + 5 on Kiri's Y; Kiri at (20, 9) gives (25, 9). Its ActorName is the string
            // "Foxling", the same speaker name the dialogue lines use.
            var foxling = new Foxling(kiri.Map.MakeEntID(), JVal.Null, new Vector2(kiri.X + 5, kiri.Y)) { ActorName = nameof(Foxling) };
            // Spawned through Core after construction; the Face call below is made on this same
            // spawned instance.
            Core.SpawnEntity(foxling);

            kiri.Face(Direction.Right);
            foxling.Face(Direction.Left);
        }

        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 022, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored)
            {
            }

            [LocMetadata("Character", "Foxling", true)]
            [Localizable(false)] public static string LineID1 = "[Inquisitive fox sounds]";
            [LocMetadata("Character", "Kiri", true)]
            [Localizable(false)] public static string LineID2 = "Yes, I have a task for you and some of your brothers and sisters.";
            [LocMetadata("Character", "Kiri", true)]
            [Localizable(false)] public static string LineID3 = "There’s a dance that Yuzu is going to with a human witch named Akko.";
            [LocMetadata("Character", "Kiri", true)]
            [Localizable(false)] public static string LineID4 = "I need time alone with Yuzu to fix things, so I will convince Akko to go outside.";
            [LocMetadata("Character", "Kiri", true)]
            [Localizable(false)] public static string LineID5 = "Once she does, I need you to delay her for a few minutes. Can I count on you?";
            [LocMetadata("Character", "Foxling", true)]
            [Localizable(false)] public static string LineID6 = "[Eager fox sounds]";

            /// <summary>
            /// Foxling lines carry bracketed sound descriptions as text, but a voice file is still
            /// looked up for them like every other line, under keys such as
            /// "RalsaFen.Scenes.MainScript.Kiriconcoctsherscheme+Sequence1.LineID6".
            /// </summary>
            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, "Foxling", Assets.VO.GetFile(typeof(Sequence1).FullName + "." + nameof(LineID1))));
                lines.Add(new DialogInfo(LineID2, "Kiri", Assets.VO.GetFile(typeof(Sequence1).FullName + "." + nameof(LineID2))));
                lines.Add(new DialogInfo(LineID3, "Kiri", Assets.VO.GetFile(typeof(Sequence1).FullName + "." + nameof(LineID3))));
                lines.Add(new DialogInfo(LineID4, "Kiri", Assets.VO.GetFile(typeof(Sequence1).FullName + "." + nameof(LineID4))));
                lines.Add(new DialogInfo(LineID5, "Kiri", Assets.VO.GetFile(typeof(Sequence1).FullName + "." + nameof(LineID5))));
                lines.Add(new DialogInfo(LineID6, "Foxling", Assets.VO.GetFile(typeof(Sequence1).FullName + "." + nameof(LineID6))));
            }
        }

        public override IEnumerable<ISceneAction> Script()
        {
            yield return Dialogue(new Sequence1("Kiri"));
        }

        protected override void OnFinish()
        {
            ExitToOverworld();
        }
    }
}
