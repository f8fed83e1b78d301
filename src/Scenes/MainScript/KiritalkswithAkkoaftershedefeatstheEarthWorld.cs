using System.Collections.Generic;
using Franca.Localization;
using RalsaFen.Dialogue;
using RalsaFen.Entities;

namespace RalsaFen.Scenes.MainScript {

	/// <summary>
	/// The player sprite is forced to its default look for this cutscene, and RequiredPlayer below
	/// limits it to Kiri, so the Kiri entity and Kiri-voiced lines always line up.
	/// </summary>
	[SceneProperties(ForceDefaultPlayerSprite = true)]
	public class KiritalkswithAkkoaftershedefeatstheEarthWorld : Scene {

		/// <summary>
		/// The map name must match the one the other prison cutscenes load, so that Akko, Kiri and
		/// Yuzu entities exist when Setup looks them up.
		/// </summary>
		public override string MapFile { get { return "elemental-prison"; } }
		public override PlayerType? RequiredPlayer { get { return PlayerType.Kiri; } }

		public override void Setup() {
			Entity akko = Akko.GetEntity();
			Entity kiri = Kiri.GetEntity();
			Entity yuzu = Yuzu.GetEntity();

			// The camera starts halfway between Yuzu and Akko. With Yuzu at (10, 4) and Akko at
			// (20, 4) it centres on (15, 4), whatever Kiri's starting spot is.
			CenterCameraOn((yuzu.Position + akko.Position) / 2);

			// Normalize elemental attunement ganics and chains
			ElementalPrison.Initialize(this.Map, false, EleOrbState.None, EleOrbState.None, EleOrbState.None, EleOrbState.None, EleOrbState.None);

			// Music starts after the prison state is set, so the theme plays over a scene that is
			// already in its final layout.
			PlayMusic(AssetType.MusThemeAkko);
		}


		/// <summary>
		/// The player can't act while the cutscene plays. Each yielded action runs to completion
		/// before the next one starts, so the run ends before any dialogue opens.
		/// </summary>
		public override IEnumerable<ISceneAction> Script() {
			Entity kiri = Kiri.GetEntity();

			// Kiri runs right to x = 33.5 over 1.35. The callback switches to the run animation so
			// the approach doesn't play as a walk. The same target and timing are used in the Ice
			// and Fire scenes.
			yield return MoveEntityTo(kiri, 33.5, Direction.Right, 1.35, (entity) => {
				entity.Run();
			});

			// Kiri talks with Akko
			yield return 
			Dialogue(new Sequence1("Kiri"));
		}
		// Akko: Wow! That was fast. I guess pelteno really can run as quickly as people say.
		// Kiri: We can all travel the realms really quickly, but I'm the fastest in my generation.
		// Akko: That's impressive. Also, I think that I do believe you about being innocent. I doubt that you would have gotten the key if you'd been responsible.
		// Kiri: No, I was framed! I just wanted to dance with Yuzu, so that I could tell her how I felt about her.
		// Akko: Oh. I didn't know you had feelings for her. I mean she's cute, so it makes sense, but she never said anything.
		// Kiri: She talked a lot about you to me.
		// Akko: She did? Huh, sometimes I wondered.
		// Akko: How did you convince the Earth Guardian to act that quickly?
		// Akko: He so loves all the formalities and ceremonies.
		// Kiri: I umm... just sort of yelled at him until he fought me and gave me the key.
		// Kiri: He was kind of annoyed, but it saved a lot of time?
		// Akko: Oh no! Kiri, you need to show the guardians more respect!
		// Kiri: You shouldn't have to be trapped any longer then necessary, just because of some stupid ceremonies.
		// Akko: Please.  I'd rather stay here a little longer then have you take unnecessary risks.
		// Akko: Promise me that you'll be more polite with the rest!
		// Akko: They aren't all as friendly and good natured as the Earth Guardian.
		// Kiri: Fine! I'll try to be nicer to them.
		
		protected override void OnFinish() {
			// Only after the dialogue is done does the player leave for portal realm 100. The Ice
			// scene sends to 102, so each scene picks its own realm by this number.
			new AdvanceToPortalRealm(AdvanceToPortalRealm.EarthIndex).Finish();
		}

		/// <summary>
		/// This tag sets where the sequence sorts in localization exports (scene 051, sequence 01).
		/// Two sequences sharing a tag would collide in that ordering.
		/// </summary>
		[LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 051, Sequence 01")]
		public class Sequence1 : DialogSequence
		{
			/// <summary>
			/// The speaker whose point of view frames the dialogue is passed in. Script passes
			/// "Kiri", matching RequiredPlayer.
			/// </summary>
			public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }

			/// <summary>
			/// Lines play in the order they are added. The second argument names the speaker and
			/// should match the field's LocMetadata character.
			/// </summary>
			protected override void FillLines(List<DialogInfo> lines)
			{
				// The voice-over key is the nested type's full name plus the field name. Renaming
				// the scene class, the sequence class or a LineID field changes the key, and the
				// recorded audio would no longer be found.
				lines.Add(new DialogInfo(LineID1, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheEarthWorld+Sequence1.LineID1")));
				lines.Add(new DialogInfo(LineID2, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheEarthWorld+Sequence1.LineID2")));
				lines.Add(new DialogInfo(LineID3, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheEarthWorld+Sequence1.LineID3")));
				lines.Add(new DialogInfo(LineID4, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheEarthWorld+Sequence1.LineID4")));
				lines.Add(new DialogInfo(LineID5, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheEarthWorld+Sequence1.LineID5")));
				lines.Add(new DialogInfo(LineID6, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheEarthWorld+Sequence1.LineID6")));
				lines.Add(new DialogInfo(LineID7, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheEarthWorld+Sequence1.LineID7")));
				lines.Add(new DialogInfo(LineID8, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheEarthWorld+Sequence1.LineID8")));
				lines.Add(new DialogInfo(LineID9, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheEarthWorld+Sequence1.LineID9")));
				lines.Add(new DialogInfo(LineID10, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheEarthWorld+Sequence1.LineID10")));
				lines.Add(new DialogInfo(LineID11, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheEarthWorld+Sequence1.LineID11")));
				lines.Add(new DialogInfo(LineID12, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheEarthWorld+Sequence1.LineID12")));
				lines.Add(new DialogInfo(LineID13, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheEarthWorld+Sequence1.LineID13")));
				lines.Add(new DialogInfo(LineID14, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheEarthWorld+Sequence1.LineID14")));
				lines.Add(new DialogInfo(LineID15, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheEarthWorld+Sequence1.LineID15")));
				lines.Add(new DialogInfo(LineID16, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheEarthWorld+Sequence1.LineID16")));
				lines.Add(new DialogInfo(LineID17, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheEarthWorld+Sequence1.LineID17")));
				lines.Add(new DialogInfo(LineID18, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheEarthWorld+Sequence1.LineID18")));
				lines.Add(new DialogInfo(LineID19, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiritalkswithAkkoaftershedefeatstheEarthWorld+Sequence1.LineID19")));
			}

			/// <summary>
			/// The field holds the source-language text; the localization system works from this
			/// field and its attributes. The Character metadata is the speaker given to translators
			/// and should agree with FillLines.
			/// </summary>
			[Localizable(false), LocMetadata("Character", "Kiri")] public static string LineID1 = "Hey, Akko! I’m back with the earth key.";
			[Localizable(false), LocMetadata("Character", "Akko")] public static string LineID2 = "Wow! That was fast. I guess pelteno really can run as quickly as people say.";
			[Localizable(false), LocMetadata("Character", "Kiri")] public static string LineID3 = "We can all travel the realms really quickly, but I’m the fastest in my generation.";
			[Localizable(false), LocMetadata("Character", "Akko")] public static string LineID4 = "That’s impressive. Also, I think that I do believe you about being innocent.";
			[Localizable(false), LocMetadata("Character", "Akko")] public static string LineID5 = "I doubt that you would have gotten the key if you’d been responsible.";
			[Localizable(false), LocMetadata("Character", "Kiri")] public static string LineID6 = "No, I was framed! I just wanted to dance with Yuzu, so that I could tell her how I felt about her.";
			[Localizable(false), LocMetadata("Character", "Akko")] public static string LineID7 = "Oh. I didn’t know you had feelings for her. I mean she’s cute, so it makes sense, but she never said anything.";
			[Localizable(false), LocMetadata("Character", "Kiri")] public static string LineID8 = "She talked a lot about you to me.";
			[Localizable(false), LocMetadata("Character", "Akko")] public static string LineID9 = "She did? Huh, sometimes I wondered.";
			[Localizable(false), LocMetadata("Character", "Akko")] public static string LineID10 = "How did you convince the Earth Guardian to act that quickly?";
			[Localizable(false), LocMetadata("Character", "Akko")] public static string LineID11 = "He so loves all the formalities and ceremonies.";
			[Localizable(false), LocMetadata("Character", "Kiri")] public static string LineID12 = "I umm... just sort of yelled at him until he fought me and gave me the key.";
			[Localizable(false), LocMetadata("Character", "Kiri")] public static string LineID13 = "He was kind of annoyed, but it saved a lot of time?";
			[Localizable(false), LocMetadata("Character", "Akko")] public static string LineID14 = "Oh no! Kiri, you need to show the guardians more respect!";
			[Localizable(false), LocMetadata("Character", "Kiri")] public static string LineID15 = "You shouldn’t have to be trapped any longer than necessary, just because of some stupid ceremonies.";
			[Localizable(false), LocMetadata("Character", "Akko")] public static string LineID16 = "Please. I’d rather stay here a little longer than have you take unnecessary risks.";
			[Localizable(false), LocMetadata("Character", "Akko")] public static string LineID17 = "Promise me that you’ll be more polite with the rest!";
			[Localizable(false), LocMetadata("Character", "Akko")] public static string LineID18 = "They aren’t all as friendly and good natured as the Earth Guardian.";
			[Localizable(false), LocMetadata("Character", "Kiri")] public static string LineID19 = "Fine! I’ll try to be nicer to them.";
		}
	}
}
