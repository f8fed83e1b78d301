/*
 * Plays a dialogue between Yuzu and Yasu on the "intermission-ice" map, then moves the game on to
 * the portal realm. Setup only starts Yuzu's theme, and no entities are placed or changed. Script
 * yields a single dialogue from Yuzu's point of view. After it ends, OnFinish builds an
 * AdvanceToPortalRealm with the named ice index and calls Finish on it. Sequence1 holds ten lines,
 * each added with its speaker tag and a voice-over file keyed by this class's nested type name and
 * the field name.
 */
using System.Collections.Generic;
using RalsaFen.Dialogue;
using RalsaFen.Entities;
using RalsaFen.Maps;
using Franca.Localization;

namespace RalsaFen.Scenes.MainScript
{
	/// <summary>
	/// Forces the default player sprite for this scene, as the other scenes in this set do.
	/// </summary>
	[SceneProperties(ForceDefaultPlayerSprite = true)]
	public class YuzutalkstoherDadaftertheiceWorld : Scene
	{
		public override string MapFile => "intermission-ice";
		public override PlayerType? RequiredPlayer => PlayerType.Yuzu;

		public override void Setup()
		{
			// Music is the only setup step; the map and characters come from the map file itself.
			PlayMusic(AssetType.MusThemeYuzu, true);
		}

		/// <summary>
		/// Localization ordering key; its scene number sets this sequence apart from the
		/// neighbouring scenes.
		/// </summary>
		[LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 038, Sequence 01")]
		public class Sequence1 : DialogSequence
		{
			/// <summary>
			/// Each field's Character metadata matches the speaker FillLines passes for the same
			/// line, here Yuzu or Yasu.
			/// </summary>
			[Localizable(false)]
			[LocMetadata("Character", "Yuzu")]
			public static string LineID1 = "Hey Dad.";
			[Localizable(false)]
			[LocMetadata("Character", "Yasu")]
			public static string LineID2 = "Hey Kiddo. How’s your quest going?";
			[Localizable(false)]
			[LocMetadata("Character", "Yuzu")]
			public static string LineID3 = "It's going alright, but Mom said something about it.";
			[Localizable(false)]
			[LocMetadata("Character", "Yasu")]
			public static string LineID4 = "Oh dear. Did she tell you how fun danger is again?";
			[Localizable(false)]
			[LocMetadata("Character", "Yuzu")]
			public static string LineID5 = "No. I mean yes, she did, but it was something else that worried me.";
			/// <summary>
			/// LineID5 and LineID6 are both Yuzu's, so two lines in a row go to the same speaker;
			/// FillLines keeps them in that order.
			/// </summary>
			[Localizable(false)]
			[LocMetadata("Character", "Yuzu")]
			public static string LineID6 = "She said that rescuing Akko would be a big romantic gesture.";
			[Localizable(false)]
			[LocMetadata("Character", "Yasu")]
			public static string LineID7 = "Oh, it will be! When your mom rescued me all those years ago, I was certainly impressed by how... well, you know...";
			[Localizable(false)]
			[LocMetadata("Character", "Yuzu")]
			public static string LineID8 = "Ugh, Dad. Too much information. Also, I’m not sure I want to be romantic with her. Or anybody, really.";
			[Localizable(false)]
			[LocMetadata("Character", "Yasu")]
			public static string LineID9 = "That seems like something you need to figure out before you finish your quest, don’t you think, Kiddo?";
			[Localizable(false)]
			[LocMetadata("Character", "Yuzu")]
			public static string LineID10 = "Maybe...";

			/// <summary>
			/// Passes the point-of-view character and mirroring flag straight to the base class;
			/// the script uses "Yuzu" unmirrored.
			/// </summary>
			public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored)
			{
			}

			/// <summary>
			/// The ten lines are added in spoken order. Each voice-over key is a literal built from
			/// the nested type name and the field name, so a renamed class or field no longer
			/// matches its key.
			/// </summary>
			protected override void FillLines(List<DialogInfo> lines)
			{
				lines.Add(new DialogInfo(LineID1, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstoherDadaftertheiceWorld+Sequence1.LineID1")));
				lines.Add(new DialogInfo(LineID2, "Yasu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstoherDadaftertheiceWorld+Sequence1.LineID2")));
				lines.Add(new DialogInfo(LineID3, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstoherDadaftertheiceWorld+Sequence1.LineID3")));
				lines.Add(new DialogInfo(LineID4, "Yasu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstoherDadaftertheiceWorld+Sequence1.LineID4")));
				lines.Add(new DialogInfo(LineID5, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstoherDadaftertheiceWorld+Sequence1.LineID5")));
				lines.Add(new DialogInfo(LineID6, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstoherDadaftertheiceWorld+Sequence1.LineID6")));
				lines.Add(new DialogInfo(LineID7, "Yasu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstoherDadaftertheiceWorld+Sequence1.LineID7")));
				lines.Add(new DialogInfo(LineID8, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstoherDadaftertheiceWorld+Sequence1.LineID8")));
				lines.Add(new DialogInfo(LineID9, "Yasu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstoherDadaftertheiceWorld+Sequence1.LineID9")));
				lines.Add(new DialogInfo(LineID10, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstoherDadaftertheiceWorld+Sequence1.LineID10")));
			}
		}

		public override IEnumerable<ISceneAction> Script()
		{
			// The scene has a single step, so OnFinish runs as soon as this dialogue completes.
			yield return Dialogue(new Sequence1("Yuzu"));
		}

		protected override void OnFinish()
		{
			// The realm is chosen through the named IceIndex constant, and Finish is called at
			// once on the new object to carry the advance out.
			new AdvanceToPortalRealm(AdvanceToPortalRealm.IceIndex).Finish();
		}
	}
}
