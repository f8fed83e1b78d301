using System.Collections.Generic;
using Franca.Localization;
using RalsaFen.Dialogue;
using RalsaFen.Entities;
using RalsaFen.Maps;

namespace RalsaFen.Scenes.MainScript {

	/// <summary>
	/// As with the other prison cutscenes, the default sprite is forced and only Kiri may play this
	/// scene.
	/// </summary>
	[SceneProperties(ForceDefaultPlayerSprite = true)]
	public class KiritalkswithAkkoaftershedefeatstheFireWorld : Scene {

		public override string MapFile { get { return "elemental-prison"; } }
		public override PlayerType? RequiredPlayer { get { return PlayerType.Kiri; } }

		public override void Setup() {
			Entity akko = Akko.GetEntity();
			Entity kiri = Kiri.GetEntity();
			Entity yuzu = Yuzu.GetEntity();

			// The camera centres on the midpoint of Yuzu and Akko, e.g. (10, 4) and (20, 4) give
			// (15, 4).
			CenterCameraOn((yuzu.Position + akko.Position) / 2);

			// Normalize elemental attunement ganics and chains
			ElementalPrison.Initialize(this.Map, false, EleOrbState.Unpowered, EleOrbState.Unpowered, EleOrbState.Unpowered, EleOrbState.Unpowered, EleOrbState.None);

			// The theme is the same as in the other prison talks, started once the prison state is
			// set.
			PlayMusic(AssetType.MusThemeAkko);
		}


		/// <summary>
		/// This scene splits its talk into three sequences with Akko emoting between them. Each
		/// yielded action finishes before the next begins.
		/// </summary>
		public override IEnumerable<ISceneAction> Script() {
			Entity kiri = Kiri.GetEntity();

			// This is the same approach as in the Earth and Ice scenes: Kiri runs right to x =
			// 33.5 over 1.35.
			yield return MoveEntityTo(kiri, 33.5, Direction.Right, 1.35, (entity) => {
				entity.Run();
			});

			// Kiri talks with Akko
			yield return 
			Dialogue(new Sequence1("Kiri"));
			
			// Akko emotes facing right, toward where Kiri stopped, between the dialogue sequences.
			// This is why the conversation is split instead of being one sequence.
			Akko.GetEntity().Face(Direction.Right);
			yield return Emote(Akko, 1, 1.33);

			yield return 
			Dialogue(new Sequence2("Kiri"));

			// A second emote before the last sequence. Removing it would let Sequence2 and
			// Sequence3 play back to back.
			yield return Emote(Akko, 1, 1.33);

			yield return 
			Dialogue(new Sequence3("Kiri"));
		}
		// Kiri: That's the last of the keys. Now, how do I get you out?
		// Akko: We should wait for Yuzu.
		// Akko: I can sense her magic, now that she has all the elemental attunements and is so close.
		// Kiri: Aren't we always waiting for Yuzu?
		// Akko: Not like that, silly!
		// Akko: It will just be a lot better if all three of us combined our efforts to open the prison.
		// Kiri: Did we always need her help? I thought that these keys were enough...
		// Akko: We could do it without her.
		// Akko: I could even do it on my own, with enough time, but it will be much faster with her help and the keys.
		// Kiri: Oh. What do we do until then?
		// Akko: Well, we could plan a date.
		// Kiri: A date? You mean like you and me?
		// Akko: Yes. Something fun and romantic, and if it goes well, you get to kiss me at the end.
		// Kiri: I umm... maybe? There is this kabuki theater I've been hearing about, or is that a stupid idea?
		// Akko: It's a date!
		// Kiri: I... I guess it is.
		
		protected override void OnFinish() {
			// Unlike the Earth and Ice scenes, this one goes straight to the next story scene on
			// the prison map instead of a portal realm.
			ChangeScene(Assets.Get<Map>(AssetType.MapElementalPrison), new YuzuArrivesattheElementalPrisonKiriMode());
		}

		/// <summary>
		/// Scene 063, sequences 01–03 must stay in play order so exported strings read in story
		/// order.
		/// </summary>
		[LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 063, Sequence 01")]
		public class Sequence1 : DialogSequence
		{
			/// <summary>
			/// The point-of-view speaker is given by the caller, here always "Kiri".
			/// </summary>
			public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }

			/// <summary>
			/// Lines play in this order. The speaker string must agree with each field's Character
			/// metadata.
			/// </summary>
			protected override void FillLines(List<DialogInfo> lines)
			{
				// The voice-over key is the full nested type name plus the field name. Renaming
				// the class or field breaks the audio lookup for that line.
				lines.Add(new DialogInfo(LineID1, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheFireWorld+Sequence1.LineID1")));
				lines.Add(new DialogInfo(LineID2, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheFireWorld+Sequence1.LineID2")));
				lines.Add(new DialogInfo(LineID3, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheFireWorld+Sequence1.LineID3")));
				lines.Add(new DialogInfo(LineID4, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheFireWorld+Sequence1.LineID4")));
			}

			[Localizable(false), LocMetadata("Character", "Kiri")] public static string LineID1 = "That’s the last of the keys. Now, how do I get you out?";
			[Localizable(false), LocMetadata("Character", "Akko")] public static string LineID2 = "We should wait for Yuzu.";
			[Localizable(false), LocMetadata("Character", "Akko")] public static string LineID3 = "I can sense her magic, now that she has all the elemental attunements and is so close.";
			[Localizable(false), LocMetadata("Character", "Kiri")] public static string LineID4 = "Aren't we always waiting for Yuzu?";
		}

		/// <summary>
		/// This is the second block, played after Akko's first emote.
		/// </summary>
		[LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 063, Sequence 02")]
		public class Sequence2 : DialogSequence
		{
			public Sequence2(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }

			/// <summary>
			/// Each key here uses "+Sequence2", so moving a field between sequences also changes
			/// the voice file it looks up.
			/// </summary>
			protected override void FillLines(List<DialogInfo> lines)
			{
				lines.Add(new DialogInfo(LineID1, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheFireWorld+Sequence2.LineID1")));
				lines.Add(new DialogInfo(LineID2, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheFireWorld+Sequence2.LineID2")));
				lines.Add(new DialogInfo(LineID3, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheFireWorld+Sequence2.LineID3")));
				lines.Add(new DialogInfo(LineID4, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheFireWorld+Sequence2.LineID4")));
				lines.Add(new DialogInfo(LineID5, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheFireWorld+Sequence2.LineID5")));
				lines.Add(new DialogInfo(LineID6, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheFireWorld+Sequence2.LineID6")));
				lines.Add(new DialogInfo(LineID7, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheFireWorld+Sequence2.LineID7")));
				lines.Add(new DialogInfo(LineID8, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheFireWorld+Sequence2.LineID8")));
				lines.Add(new DialogInfo(LineID9, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheFireWorld+Sequence2.LineID9")));
			}

			[Localizable(false), LocMetadata("Character", "Akko")] public static string LineID1 = "Not like that, silly!";
			[Localizable(false), LocMetadata("Character", "Akko")] public static string LineID2 = "It will just be a lot better if all three of us combined our efforts to open the prison.";
			[Localizable(false), LocMetadata("Character", "Kiri")] public static string LineID3 = "Did we always need her help? I thought that these keys were enough…";
			[Localizable(false), LocMetadata("Character", "Akko")] public static string LineID4 = "We could do it without her.";
			[Localizable(false), LocMetadata("Character", "Akko")] public static string LineID5 = "I could even do it on my own, with enough time, but it will be much faster with her help and the keys.";
			[Localizable(false), LocMetadata("Character", "Kiri")] public static string LineID6 = "Oh. What do we do until then?";
			[Localizable(false), LocMetadata("Character", "Akko")] public static string LineID7 = "Well, we could plan a date.";
			[Localizable(false), LocMetadata("Character", "Kiri")] public static string LineID8 = "A date? You mean like you and me?";
			[Localizable(false), LocMetadata("Character", "Akko")] public static string LineID9 = "Yes. Something fun and romantic, and if it goes well, you get to kiss me at the end.";
		}

		/// <summary>
		/// This is the final block, played after the second emote.
		/// </summary>
		[LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 063, Sequence 03")]
		public class Sequence3 : DialogSequence
		{
			public Sequence3(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }

			/// <summary>
			/// These three lines end the scene. OnFinish runs only after Script is exhausted.
			/// </summary>
			protected override void FillLines(List<DialogInfo> lines)
			{
				lines.Add(new DialogInfo(LineID1, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheFireWorld+Sequence3.LineID1")));
				lines.Add(new DialogInfo(LineID2, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheFireWorld+Sequence3.LineID2")));
				lines.Add(new DialogInfo(LineID3, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheFireWorld+Sequence3.LineID3")));
			}

			[Localizable(false), LocMetadata("Character", "Kiri")] public static string LineID1 = "I umm… maybe? There is this kabuki theater I’ve been hearing about, or is that a stupid idea?";
			[Localizable(false), LocMetadata("Character", "Akko")] public static string LineID2 = "It's a date!";
			[Localizable(false), LocMetadata("Character", "Kiri")] public static string LineID3 = "I… I guess it is.";
		}
	}
}
