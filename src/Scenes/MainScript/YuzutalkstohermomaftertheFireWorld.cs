/*
 * Plays Yuzu's call with Yumi on the "intermission-fire" map, then switches to the elemental
 * prison. Setup only starts music, and Script yields a single dialogue from Yuzu's point of view.
 * Unlike the intermission scenes that advance to the portal realm, OnFinish loads the prison map
 * asset and changes directly to a new YuzuArrivesattheElementalPrison scene. Sequence1 has ten
 * lines in which Yumi speaks twice in a row at two points. Each line is added with its speaker tag
 * and a voice-over file keyed by the nested type name and the field name.
 */
using System.Collections.Generic;
using RalsaFen.Dialogue;
using RalsaFen.Entities;
using RalsaFen.Maps;
using Franca.Localization;

namespace RalsaFen.Scenes.MainScript
{
	/// <summary>
	/// Forces the default player sprite, like the other scenes in this set.
	/// </summary>
	[SceneProperties(ForceDefaultPlayerSprite = true)]
	public class YuzutalkstohermomaftertheFireWorld : Scene
	{
		public override string MapFile => "intermission-fire";
		public override PlayerType? RequiredPlayer => PlayerType.Yuzu;

		public override void Setup()
		{
			// Starting music is the only setup step; no entities are positioned here.
			PlayMusic(AssetType.MusThemeYuzu, true);
		}

		/// <summary>
		/// Localization ordering key; its scene number places this sequence after the earlier
		/// scenes' keys.
		/// </summary>
		[LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 045, Sequence 01")]
		public class Sequence1 : DialogSequence
		{
			/// <summary>
			/// Each field's Character metadata matches the speaker FillLines passes for the same
			/// line.
			/// </summary>
			[Localizable(false)]
			[LocMetadata("Character", "Yuzu")]
			public static string LineID1 = "Hey Mom! I’m about to go to the elemental prison. I just was hoping that you'd wish me luck.";
			[Localizable(false)]
			[LocMetadata("Character", "Yumi")]
			public static string LineID2 = "Of course, Dear. You’ll do great! You’ve already done the hard part of your adventure!";
			[Localizable(false)]
			[LocMetadata("Character", "Yuzu")]
			public static string LineID3 = "I guess. I’m still worried about losing them as friends after I come clean.";
			[Localizable(false)]
			[LocMetadata("Character", "Yumi")]
			public static string LineID4 = "Kiri and Akko?";
			[Localizable(false)]
			[LocMetadata("Character", "Yuzu")]
			public static string LineID5 = "Yeah.";
			/// <summary>
			/// LineID6 and LineID7 are both Yumi's, and so are LineID9 and LineID10, so consecutive
			/// lines share a speaker; FillLines keeps that order.
			/// </summary>
			[Localizable(false)]
			[LocMetadata("Character", "Yumi")]
			public static string LineID6 = "Being your truest self is the only way to be a person’s friend.";
			[Localizable(false)]
			[LocMetadata("Character", "Yumi")]
			public static string LineID7 = "I think they understand that and if they don’t, then they weren’t as good friends as you thought.";
			[Localizable(false)]
			[LocMetadata("Character", "Yuzu")]
			public static string LineID8 = "I wasn't totally honest with them, though. What if they're mad?";
			[Localizable(false)]
			[LocMetadata("Character", "Yumi")]
			public static string LineID9 = "Even if they are, and I don't think that they will be, I think you’ll work it out. Call it mother’s intuition.";
			[Localizable(false)]
			[LocMetadata("Character", "Yumi")]
			public static string LineID10 = "Now go punch anything between you and your not-girlfriends!";

			/// <summary>
			/// Forwards the point-of-view character and mirroring flag to DialogSequence unchanged.
			/// </summary>
			public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored)
			{
			}

			/// <summary>
			/// Lines are added in spoken order. The voice-over keys are literals built from the
			/// nested type name and the field name, so renaming either leaves a line without its
			/// matching key.
			/// </summary>
			protected override void FillLines(List<DialogInfo> lines)
			{
				lines.Add(new DialogInfo(LineID1, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstohermomaftertheFireWorld+Sequence1.LineID1")));
				lines.Add(new DialogInfo(LineID2, "Yumi", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstohermomaftertheFireWorld+Sequence1.LineID2")));
				lines.Add(new DialogInfo(LineID3, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstohermomaftertheFireWorld+Sequence1.LineID3")));
				lines.Add(new DialogInfo(LineID4, "Yumi", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstohermomaftertheFireWorld+Sequence1.LineID4")));
				lines.Add(new DialogInfo(LineID5, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstohermomaftertheFireWorld+Sequence1.LineID5")));
				lines.Add(new DialogInfo(LineID6, "Yumi", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstohermomaftertheFireWorld+Sequence1.LineID6")));
				lines.Add(new DialogInfo(LineID7, "Yumi", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstohermomaftertheFireWorld+Sequence1.LineID7")));
				lines.Add(new DialogInfo(LineID8, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstohermomaftertheFireWorld+Sequence1.LineID8")));
				lines.Add(new DialogInfo(LineID9, "Yumi", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstohermomaftertheFireWorld+Sequence1.LineID9")));
				lines.Add(new DialogInfo(LineID10, "Yumi", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.YuzutalkstohermomaftertheFireWorld+Sequence1.LineID10")));
			}
		}

		public override IEnumerable<ISceneAction> Script()
		{
			// A single dialogue is the whole script, so the scene change in OnFinish follows
			// straight after it.
			yield return Dialogue(new Sequence1("Yuzu"));
		}

		protected override void OnFinish()
		{
			// Loads the prison map through Assets.Get and pairs it with a fresh instance of the
			// next scene, so the story moves on from this OnFinish rather than returning to a
			// level.
			ChangeScene(Assets.Get<Map>(AssetType.MapElementalPrison), new YuzuArrivesattheElementalPrison());
		}
	}
}
