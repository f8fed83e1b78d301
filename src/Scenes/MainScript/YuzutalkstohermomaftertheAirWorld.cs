/*
 * Plays a conversation between Yuzu and Yumi on the "intermission-air" map, then advances to the
 * portal realm. Setup only starts music. Script yields one dialogue, and OnFinish then builds an
 * AdvanceToPortalRealm from the literal 103 and finishes it straight away. Sequence1's thirteen
 * lines strictly alternate between Yumi and Yuzu, opening and closing with Yumi. FillLines sends
 * each line with its speaker tag and a voice-over file keyed by the nested type name and the field
 * name.
 */
using System.Collections.Generic;
using System.Linq;
using RalsaFen.Dialogue;
using RalsaFen.Entities;
using RalsaFen.Maps;
using Franca.Localization;

namespace RalsaFen.Scenes.MainScript
{
	/// <summary>
	/// Forces the default player sprite, matching the other scenes in this set.
	/// </summary>
	[SceneProperties(ForceDefaultPlayerSprite = true)]
	public class YuzutalkstohermomaftertheAirWorld : Scene
	{
		/// <summary>
		/// Names the map this scene loads; Setup places no entities, so everything shown comes from
		/// this map.
		/// </summary>
		public override string MapFile => "intermission-air";
		public override PlayerType? RequiredPlayer => PlayerType.Yuzu;

		public override void Setup()
		{
			// Starting Yuzu's theme is the scene's only setup step.
			PlayMusic(AssetType.MusThemeYuzu, true);
		}

		/// <summary>
		/// Localization ordering key; its scene number keeps this sequence distinct from the other
		/// scenes' sequences.
		/// </summary>
		[LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 042, Sequence 01")]
		public class Sequence1 : DialogSequence
		{
			/// <summary>
			/// Each field's Character metadata matches the speaker FillLines passes for the same
			/// line, alternating Yumi and Yuzu.
			/// </summary>
			[Localizable(false)]
			[LocMetadata("Character", "Yumi")]
			public static string LineID1 = "Sweetie! It’s wonderful to hear from you. How is your adventure going?";
			[Localizable(false)]
			[LocMetadata("Character", "Yuzu")]
			public static string LineID2 = "I only have one more elemental attunement before I’m done.";
			[Localizable(false)]
			[LocMetadata("Character", "Yumi")]
			public static string LineID3 = "How exciting! Are you looking forward to Akko swooning at your big romantic gesture?";
			[Localizable(false)]
			[LocMetadata("Character", "Yuzu")]
			public static string LineID4 = "Well, umm… Not so much?";
			[Localizable(false)]
			[LocMetadata("Character", "Yumi")]
			public static string LineID5 = "Oh! You want Kiri instead? She’s so pretty and such a bad girl. I don't blame you at all.";
			[Localizable(false)]
			[LocMetadata("Character", "Yuzu")]
			public static string LineID6 = "Mom!";
			[Localizable(false)]
			[LocMetadata("Character", "Yumi")]
			public static string LineID7 = "Sorry. I was just thinking how cute you and Kiri would look together.";
			[Localizable(false)]
			[LocMetadata("Character", "Yuzu")]
			public static string LineID8 = "I don’t want to date Akko -or- Kiri!";
			[Localizable(false)]
			[LocMetadata("Character", "Yumi")]
			public static string LineID9 = "There’s someone else?";
			[Localizable(false)]
			[LocMetadata("Character", "Yuzu")]
			public static string LineID10 = "No. I just… It’s not something I want right now, or maybe at all.";
			[Localizable(false)]
			[LocMetadata("Character", "Yumi")]
			public static string LineID11 = "Oh! Well, I can certainly understand not wanting to be tied down at your age…";
			[Localizable(false)]
			[LocMetadata("Character", "Yuzu")]
			public static string LineID12 = "It’s not that. I just don’t think that I want a relationship.";
			[Localizable(false)]
			[LocMetadata("Character", "Yumi")]
			public static string LineID13 = "That’s okay, too, Dear! You’ll have more time for adventures that way!";

			/// <summary>
			/// Hands the point-of-view character and mirroring flag to DialogSequence; Script
			/// passes "Yuzu" with the default of no mirroring.
			/// </summary>
			public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored)
			{
			}

			/// <summary>
			/// Adds all thirteen lines in spoken order, LineID1 through LineID13. Each voice-over
			/// key is a literal holding this nested type name and the field name, so renaming the
			/// class, namespace or any field breaks the match between a line and its audio. Adding
			/// a line means adding the field, its metadata and a matching entry here.
			/// </summary>
			protected override void FillLines(List<DialogInfo> lines)
			{
				lines.Add(new DialogInfo(LineID1, "Yumi", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstohermomaftertheAirWorld+Sequence1.LineID1")));
				lines.Add(new DialogInfo(LineID2, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstohermomaftertheAirWorld+Sequence1.LineID2")));
				lines.Add(new DialogInfo(LineID3, "Yumi", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstohermomaftertheAirWorld+Sequence1.LineID3")));
				lines.Add(new DialogInfo(LineID4, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstohermomaftertheAirWorld+Sequence1.LineID4")));
				lines.Add(new DialogInfo(LineID5, "Yumi", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstohermomaftertheAirWorld+Sequence1.LineID5")));
				lines.Add(new DialogInfo(LineID6, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstohermomaftertheAirWorld+Sequence1.LineID6")));
				lines.Add(new DialogInfo(LineID7, "Yumi", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstohermomaftertheAirWorld+Sequence1.LineID7")));
				lines.Add(new DialogInfo(LineID8, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstohermomaftertheAirWorld+Sequence1.LineID8")));
				lines.Add(new DialogInfo(LineID9, "Yumi", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstohermomaftertheAirWorld+Sequence1.LineID9")));
				lines.Add(new DialogInfo(LineID10, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstohermomaftertheAirWorld+Sequence1.LineID10")));
				lines.Add(new DialogInfo(LineID11, "Yumi", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstohermomaftertheAirWorld+Sequence1.LineID11")));
				lines.Add(new DialogInfo(LineID12, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstohermomaftertheAirWorld+Sequence1.LineID12")));
				lines.Add(new DialogInfo(LineID13, "Yumi", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstohermomaftertheAirWorld+Sequence1.LineID13")));
			}
		}

		public override IEnumerable<ISceneAction> Script()
		{
			// One dialogue is the whole script, seen from Yuzu's point of view; OnFinish follows
			// when it ends.
			yield return Dialogue(new Sequence1("Yuzu"));
		}

		protected override void OnFinish()
		{
			// Passes the literal 103 where the ice scene uses the named IceIndex constant. The
			// value is used as given, and Finish is called immediately on the new object.
			new AdvanceToPortalRealm(103).Finish();
		}
	}
}
