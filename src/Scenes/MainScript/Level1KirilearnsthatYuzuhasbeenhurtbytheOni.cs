/*
 * Plays a short Kiri-only cutscene. Setup puts Kiri where Yuzu stood, takes Yuzu off the map and
 * spawns a foxling. Script then walks the foxling up to Kiri and plays a six-line exchange, after
 * which OnFinish re-enters the current level. Setup runs before Script, so the foxling exists by
 * the time Script looks it up.
 */
using System.Collections.Generic;
using Franca;
using Franca.Localization;
using RalsaFen;
using RalsaFen.Dialogue;
using RalsaFen.Entities;
using RalsaFen.Maps;

namespace RalsaFen.Scenes.MainScript {
	[SceneProperties(ForceDefaultPlayerSprite = true)]
	public class Level1KirilearnsthatYuzuhasbeenhurtbytheOni : Scene {
		public override string MapFile => "cutscene-kiri-summer";

		public override PlayerType? RequiredPlayer => PlayerType.Kiri;

		public override void Setup() {
			Entity yuzu = Yuzu.GetEntity();
			Entity kiri = Kiri.GetEntity();
			// Yuzu's position is copied to Kiri before the next line removes Yuzu, so these two
			// steps must stay in this order.
			kiri.Pos3D = yuzu.Pos3D;
			yuzu.Map.Entities.Remove(yuzu);
			// The foxling starts at map point (31, 14) and is named "Foxling", the same speaker
			// name Sequence1 gives its lines.
			Core.SpawnEntity(new Foxling(kiri.Map.MakeEntID(), JVal.Null, new Vector2(31, 14)) { ActorName = "Foxling" });
			kiri.Face(Direction.Right);
			PlayMusic(AssetType.MusThemeKiri2);
		}

		public override IEnumerable<ISceneAction> Script() {
			// The first step yields nothing, so the entity lookups below happen one scene step
			// after Setup.
			yield return null;
			Entity kiri = Kiri.GetEntity();
			Entity foxling = Foxling.GetEntity();

			// The foxling stops 9 units to the right of Kiri's X, facing left toward her.
			yield return MoveEntityTo(foxling, kiri.X + 9, Direction.Left, 1.35, null);
			yield return Dialogue(new Sequence1("Kiri"));
		}

		protected override void OnFinish() {
			EnterCurrentLevel();
		}

		[LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 008, Sequence 01")]
		public class Sequence1 : DialogSequence {
			[Localizable(false), LocMetadata("Character", "Foxling")]
			public static string LineID1 = "[Stressed fox sounds]";
			[Localizable(false), LocMetadata("Character", "Kiri")]
			public static string LineID2 = "WHAT? Yuzu's been hurt? Is… Is she alright?";
			[Localizable(false), LocMetadata("Character", "Foxling")]
			public static string LineID3 = "[Reassuring fox sounds]";
			[Localizable(false), LocMetadata("Character", "Kiri")]
			public static string LineID4 = "She'll really be... okay? That's a relief, but I should still be there.";
			[Localizable(false), LocMetadata("Character", "Kiri")]
			public static string LineID5 = "Please inform my uncle of the reason I’ll be missing our usual dinner this evening.";
			[Localizable(false), LocMetadata("Character", "Foxling")]
			public static string LineID6 = "[Affirmative fox sounds]";

			public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }

			/// <summary>
			/// Lines play in the order added. Each voice file key is the nested type's full name, a
			/// dot and the field name, for example the full name of Sequence1 followed by
			/// ".LineID1".
			/// </summary>
			protected override void FillLines(List<DialogInfo> lines) {
				lines.Add(new DialogInfo(LineID1, "Foxling", Assets.VO.GetFile(typeof(Sequence1).FullName + "." + nameof(LineID1))));
				lines.Add(new DialogInfo(LineID2, "Kiri", Assets.VO.GetFile(typeof(Sequence1).FullName + "." + nameof(LineID2))));
				lines.Add(new DialogInfo(LineID3, "Foxling", Assets.VO.GetFile(typeof(Sequence1).FullName + "." + nameof(LineID3))));
				lines.Add(new DialogInfo(LineID4, "Kiri", Assets.VO.GetFile(typeof(Sequence1).FullName + "." + nameof(LineID4))));
				lines.Add(new DialogInfo(LineID5, "Kiri", Assets.VO.GetFile(typeof(Sequence1).FullName + "." + nameof(LineID5))));
				lines.Add(new DialogInfo(LineID6, "Foxling", Assets.VO.GetFile(typeof(Sequence1).FullName + "." + nameof(LineID6))));
			}
		}
	}
}
