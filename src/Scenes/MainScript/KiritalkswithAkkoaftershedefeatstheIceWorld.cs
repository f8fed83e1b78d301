using System.Collections.Generic;
using Franca.Localization;
using RalsaFen.Dialogue;
using RalsaFen.Entities;

namespace RalsaFen.Scenes.MainScript {

	/// <summary>
	/// Only Kiri may play this scene, using the default sprite.
	/// </summary>
	[SceneProperties(ForceDefaultPlayerSprite = true)]
	public class KiritalkswithAkkoaftershedefeatstheIceWorld : Scene {

		public override string MapFile { get { return "elemental-prison"; } }
		public override PlayerType? RequiredPlayer { get { return PlayerType.Kiri; } }

		public override void Setup() {
			Entity akko = Akko.GetEntity();
			Entity kiri = Kiri.GetEntity();
			Entity yuzu = Yuzu.GetEntity();

			// The camera centres on the midpoint of Yuzu and Akko, the same framing as the sibling
			// scenes.
			CenterCameraOn((yuzu.Position + akko.Position) / 2);

			// Normalize elemental attunement ganics and chains
			ElementalPrison.Initialize(this.Map, false, EleOrbState.Unpowered, EleOrbState.Unpowered, EleOrbState.None, EleOrbState.None, EleOrbState.None);

			// The music matches the other prison cutscenes.
			PlayMusic(AssetType.MusThemeAkko);
		}


		/// <summary>
		/// A single approach and one dialogue sequence make up this scene. OnFinish follows once
		/// both finish.
		/// </summary>
		public override IEnumerable<ISceneAction> Script() {
			Entity kiri = Kiri.GetEntity();

			// The run to x = 33.5 over 1.35 is the same as in the sibling scenes.
			yield return MoveEntityTo(kiri, 33.5, Direction.Right, 1.35, (entity) => {
				entity.Run();
			});

			// Kiri talks with Akko
			yield return 
			Dialogue(new Sequence1("Kiri"));
		}
		// Kiri: I'm back with the key, Akko.
		// Akko: That's great.  How did being nice to the guardian go?
		// Kiri: Well umm... I'm pretty sure that she was flirting with me?
		// Akko: Oh.  You don't have to be quite -that- nice.
		// Kiri: I suppose, but that kind of thing just sort of happens a lot.
		// Akko: I guess that it would. So, I had a funny thought while you were away.
		// Kiri: You did?
		// Akko: Yeah. I always wanted to get out of town and go on an adventure with a cute guy or girl.
		// Akko: Even if being trapped in a magical prison isn't quite what I had in mind.
		// Kiri: You think I'm cute?
		// Akko: In a mysterious bad girl sort of way? Definitely!
		// Kiri: I... I should get that next key!
		
		protected override void OnFinish() {
			// The next destination is portal realm 102. The Earth scene uses 100, so this number
			// alone decides where the player goes.
			new AdvanceToPortalRealm(102).Finish();
		}

		/// <summary>
		/// Scene 057, sequence 01 fixes this block's place in localization exports.
		/// </summary>
		[LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 057, Sequence 01")]
		public class Sequence1 : DialogSequence
		{
			public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }

			/// <summary>
			/// Lines play in add order. The speaker argument must match each field's Character
			/// metadata.
			/// </summary>
			protected override void FillLines(List<DialogInfo> lines)
			{
				// The voice-over key is the full nested type name plus the field name. Renaming
				// either loses the recorded audio.
				lines.Add(new DialogInfo(LineID1, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheIceWorld+Sequence1.LineID1")));
				lines.Add(new DialogInfo(LineID2, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheIceWorld+Sequence1.LineID2")));
				lines.Add(new DialogInfo(LineID3, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheIceWorld+Sequence1.LineID3")));
				lines.Add(new DialogInfo(LineID4, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheIceWorld+Sequence1.LineID4")));
				lines.Add(new DialogInfo(LineID5, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheIceWorld+Sequence1.LineID5")));
				lines.Add(new DialogInfo(LineID6, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheIceWorld+Sequence1.LineID6")));
				lines.Add(new DialogInfo(LineID7, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheIceWorld+Sequence1.LineID7")));
				lines.Add(new DialogInfo(LineID8, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheIceWorld+Sequence1.LineID8")));
				lines.Add(new DialogInfo(LineID9, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheIceWorld+Sequence1.LineID9")));
				lines.Add(new DialogInfo(LineID10, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheIceWorld+Sequence1.LineID10")));
				lines.Add(new DialogInfo(LineID11, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheIceWorld+Sequence1.LineID11")));
				lines.Add(new DialogInfo(LineID12, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheIceWorld+Sequence1.LineID12")));
			}

			/// <summary>
			/// This field holds the source-language text for translation, keyed by its name.
			/// </summary>
			[Localizable(false), LocMetadata("Character", "Kiri")] public static string LineID1 = "I’m back with the key, Akko.";
			[Localizable(false), LocMetadata("Character", "Akko")] public static string LineID2 = "That’s great. How did being nice to the guardian go?";
			[Localizable(false), LocMetadata("Character", "Kiri")] public static string LineID3 = "Well umm... I’m pretty sure that she was flirting with me?";
			[Localizable(false), LocMetadata("Character", "Akko")] public static string LineID4 = "Oh. You don't have to be quite -that- nice.";
			[Localizable(false), LocMetadata("Character", "Kiri")] public static string LineID5 = "I suppose, but that kind of thing just sort of happens a lot.";
			[Localizable(false), LocMetadata("Character", "Akko")] public static string LineID6 = "I guess that it would. So, I had a funny thought while you were away.";
			[Localizable(false), LocMetadata("Character", "Kiri")] public static string LineID7 = "You did?";
			[Localizable(false), LocMetadata("Character", "Akko")] public static string LineID8 = "Yeah. I always wanted to get out of town and go on an adventure with a cute guy or girl.";
			[Localizable(false), LocMetadata("Character", "Akko")] public static string LineID9 = "Even if being trapped in a magical prison isn’t quite what I had in mind.";
			[Localizable(false), LocMetadata("Character", "Kiri")] public static string LineID10 = "You think I'm cute?";
			[Localizable(false), LocMetadata("Character", "Akko")] public static string LineID11 = "In a mysterious bad girl sort of way? Definitely!";
			[Localizable(false), LocMetadata("Character", "Kiri")] public static string LineID12 = "I... I should get that next key!";
		}
	}
}
