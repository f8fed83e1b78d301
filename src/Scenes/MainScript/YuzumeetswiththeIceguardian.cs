/*
 * Plays a cutscene on map "4-8" in which Yuzu meets the ice guardian. Setup positions both
 * entities, removes a map layer, pacifies the guardian, clears its AI and starts music. Script
 * then yields the dialogue followed by an emote, and OnFinish returns to the current level. The
 * nested Sequence1 supplies eight lines, each paired with a speaker tag and a voice-over file
 * whose key is built from the nested type name and field name.
 */
using System.Collections.Generic;
using RalsaFen.Dialogue;
using RalsaFen.Entities;
using RalsaFen.Maps;
using Franca.Localization;

namespace RalsaFen.Scenes.MainScript
{
	[SceneProperties(ForceDefaultPlayerSprite = true)]
	public class YuzumeetswiththeIceguardian : Scene
	{
		public override string MapFile => "4-8";
		public override PlayerType? RequiredPlayer => PlayerType.Yuzu;

		public override void Setup()
		{
			Entity yuzu = Yuzu.GetEntity();

			// Both entities are fetched before any positioning, so the guardian's Y can be copied
			// from Yuzu's below.
			Entity npcIce = Character.GetEntity("IceGuardian", true);
			// With Yuzu at X 14 and the guardian at X 18, they stand four units apart; copying
			// Yuzu's current Y puts them on the same row, so Yuzu's Y must already be final when
			// it is read.
			yuzu.X = 14;
			npcIce.X = 18;
			npcIce.Y = yuzu.Y;
			
			// Removes the Platform4 layer from the active layers before the scene plays.
			Map.RemoveActiveLayer("Platform4");
			
			// Make the ice guardian non-evil.
			if (npcIce is IPacifiable pacifiable)
			{
				// The pattern match skips guardians that do not implement IPacifiable instead of
				// failing on a cast.
				pacifiable.Pacify();
			}

			// The guardian is activated first and then given a null AI, so it is active in the
			// scene with no AI routine assigned.
			npcIce.Activate();
			npcIce.SetAI(null);

			PlayMusic(AssetType.MusThemeYuzu, true);
		}

		/// <summary>
		/// Ordering key for localization; the scene number in it differs from the other scenes'
		/// keys.
		/// </summary>
		[LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 037, Sequence 01")]
		public class Sequence1 : DialogSequence
		{
			/// <summary>
			/// Each line's Character metadata matches the speaker string FillLines passes for that
			/// same line.
			/// </summary>
			[Localizable(false)]
			[LocMetadata("Character", "Ice")]
			public static string LineID1 = "Ah. Yuzu! You just missed your lovely friend. I gave her the key, just a little while ago.";
			[Localizable(false)]
			[LocMetadata("Character", "Yuzu")]
			public static string LineID2 = "Kiri? She wasn’t rude to you?";
			[Localizable(false)]
			[LocMetadata("Character", "Ice")]
			public static string LineID3 = "Oh no. I quite enjoyed meeting her. I just wish that she hadn’t been in such a hurry.";
			[Localizable(false)]
			[LocMetadata("Character", "Yuzu")]
			public static string LineID4 = "Huh. The other guardians said she was rude.";
			[Localizable(false)]
			[LocMetadata("Character", "Ice")]
			public static string LineID5 = "They did, but to my eyes, she was quite lovely.";
			[Localizable(false)]
			[LocMetadata("Character", "Yuzu")]
			public static string LineID6 = "Umm, right. So I guess we need to battle before you can help me get my attunement?";
			[Localizable(false)]
			[LocMetadata("Character", "Ice")]
			public static string LineID7 = "We do, yes. Are you ready?";
			[Localizable(false)]
			[LocMetadata("Character", "Yuzu")]
			public static string LineID8 = "You bet!";

			/// <summary>
			/// Forwards the point-of-view character and mirroring flag to DialogSequence; Script
			/// passes "Yuzu" and keeps the default of no mirroring.
			/// </summary>
			public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored)
			{
			}

			/// <summary>
			/// Lines are added in spoken order. The voice-over keys are literals made of the nested
			/// type name ("+Sequence1") and the field name, so renaming the class, namespace or a
			/// field leaves these keys pointing at the old names.
			/// </summary>
			protected override void FillLines(List<DialogInfo> lines)
			{
				lines.Add(new DialogInfo(LineID1, "Ice", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzumeetswiththeIceguardian+Sequence1.LineID1")));
				lines.Add(new DialogInfo(LineID2, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzumeetswiththeIceguardian+Sequence1.LineID2")));
				lines.Add(new DialogInfo(LineID3, "Ice", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzumeetswiththeIceguardian+Sequence1.LineID3")));
				lines.Add(new DialogInfo(LineID4, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzumeetswiththeIceguardian+Sequence1.LineID4")));
				lines.Add(new DialogInfo(LineID5, "Ice", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzumeetswiththeIceguardian+Sequence1.LineID5")));
				lines.Add(new DialogInfo(LineID6, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzumeetswiththeIceguardian+Sequence1.LineID6")));
				lines.Add(new DialogInfo(LineID7, "Ice", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzumeetswiththeIceguardian+Sequence1.LineID7")));
				lines.Add(new DialogInfo(LineID8, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzumeetswiththeIceguardian+Sequence1.LineID8")));
			}
		}

		public override IEnumerable<ISceneAction> Script()
		{
			// The dialogue is yielded first from Yuzu's point of view, so the emote below comes
			// only after the conversation.
			yield return Dialogue(new Sequence1("Yuzu"));
			yield return Emote(Yuzu, 1);
		}

		protected override void OnFinish()
		{
			// When the script ends, control goes back to the current level rather than to a
			// different map or scene.
			EnterCurrentLevel();
		}
	}
}
