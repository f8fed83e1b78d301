/*
 * Plays a summer cutscene that branches on which of two players is active. When Yuzu plays, the
 * camera is locked and her parents' postcard is read. When Kiri plays, Kiri's inner monologue runs
 * instead, and she gets one more line at the end. Both branches share the middle: Kiri walks in,
 * the two talk, Yuzu runs off to the right while Kiri may turn to follow her, and Kiri emotes.
 * Each dialogue is a nested DialogSequence whose static strings are paired with voice files by a
 * key built from the type and field names.
 */
using System.Collections.Generic;
using RalsaFen.Dialogue;
using RalsaFen.Entities;
using RalsaFen.Maps;
using RalsaFen.Scenes;
using RalsaFen.Sprites;
using RalsaFen.Transitions;
using Franca.Easing;
using Franca.Localization;

namespace RalsaFen.Scenes.MainScript
{
	/// <summary>
	/// Cutscene playable as either Yuzu or Kiri; Script checks ActivePlayer to pick which lines to
	/// show.
	/// </summary>
	[SceneProperties(ForceDefaultPlayerSprite = true)]
	public class CutsceneYuzusFirstMessage : Scene
	{
		public override string MapFile => "cutscene-kiri-summer";
		
		/// <summary>
		/// Iterator that lists the two player types this scene accepts, with Yuzu first.
		/// </summary>
		public override IEnumerable<PlayerType> PossiblePlayers
		{
			get
			{
				yield return PlayerType.Yuzu;
				yield return PlayerType.Kiri;
			}
		}
		
		#region Lines
		
		/// <summary>
		/// Postcard read in the Yuzu branch and split between two speakers. The speaker passed to
		/// each DialogInfo matches the character in its field's LocMetadata.
		/// </summary>
		[LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 002, Sequence 01")]
		public class Sequence1 : DialogSequence
		{
			public Sequence1(string povChar, bool povMirrored = false)
				: base(povChar, povMirrored) {}
			
			/// <summary>
			/// These are plain static fields that FillLines reads when it runs, so changing a value
			/// changes the text shown from then on.
			/// </summary>
			[Localizable(false), LocMetadata("Character", "Yasu")]
			public static string LineID1 = "Kiddo, your mom and I heard you were given your first messenger assignment, and we couldn't be prouder.";
			[Localizable(false), LocMetadata("Character", "Yasu")]
			public static string LineID2 = "You're going on your first grand adventure, where you'll encounter many new things.";
			[Localizable(false), LocMetadata("Character", "Yumi")]
			public static string LineID3 = "If you're lucky, some of them might even be dangerous.";
			[Localizable(false), LocMetadata("Character", "Yasu")]
			public static string LineID4 = "You'll do great, just remember to enjoy the journey…";
			[Localizable(false), LocMetadata("Character", "Yumi")]
			public static string LineID5 = "And if someone punches you, you punch 'em right back!";
			[Localizable(false), LocMetadata("Character", "Yasu")]
			public static string LineID6 = "Sorry that we couldn't see you off, but as a messenger yourself now, you know how it is.";
			[Localizable(false), LocMetadata("Character", "Yasu")]
			public static string LineID7 = "Love, Mom and Dad";
			[Localizable(false), LocMetadata("Character", "Yasu")]
			public static string LineID8 = "PS: This postcard is enchanted to let us all communicate, so don’t be a stranger, Kiddo.";
			[Localizable(false), LocMetadata("Character", "Yasu")]
			public static string LineID9 = "Also, do be careful, your second chance ability won’t protect you from everything.";
			
			/// <summary>
			/// Adds the lines in display order; each line gets its speaker and a voice file looked
			/// up by the key "type+Sequence1.LineIDn".
			/// </summary>
			protected override void FillLines(List<DialogInfo> lines)
			{
				//Yasu
				lines.Add(new DialogInfo(LineID1, "Yasu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneYuzusFirstMessage+Sequence1.LineID1")));
				lines.Add(new DialogInfo(LineID2, "Yasu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneYuzusFirstMessage+Sequence1.LineID2")));
				//Yumi
				lines.Add(new DialogInfo(LineID3, "Yumi", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneYuzusFirstMessage+Sequence1.LineID3")));
				//Yasu
				lines.Add(new DialogInfo(LineID4, "Yasu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneYuzusFirstMessage+Sequence1.LineID4")));
				//Yumi
				lines.Add(new DialogInfo(LineID5, "Yumi", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneYuzusFirstMessage+Sequence1.LineID5")));
				//Yasu
				lines.Add(new DialogInfo(LineID6, "Yasu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneYuzusFirstMessage+Sequence1.LineID6")));
				lines.Add(new DialogInfo(LineID7, "Yasu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneYuzusFirstMessage+Sequence1.LineID7")));
				lines.Add(new DialogInfo(LineID8, "Yasu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneYuzusFirstMessage+Sequence1.LineID8")));
				lines.Add(new DialogInfo(LineID9, "Yasu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneYuzusFirstMessage+Sequence1.LineID9")));
			}
		}
		
		/// <summary>
		/// Monologue shown only in the Kiri branch, with Kiri's view mirrored.
		/// </summary>
		[LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 002, Sequence 02")]
		public class Sequence2 : DialogSequence
		{
			public Sequence2(string povChar, bool povMirrored = false)
				: base(povChar, povMirrored) {}
			
			[Localizable(false), LocMetadata("Character", "Kiri")]
			public static string LineID1 = "Okay Kiri, you just need to play it cool, but not too cool.";
			[Localizable(false), LocMetadata("Character", "Kiri")]
			public static string LineID2 = "This is a great chance to congratulate Yuzu and let her know how important she is to you.";
			
			protected override void FillLines(List<DialogInfo> lines)
			{
				//Kiri
				lines.Add(new DialogInfo(LineID1, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneYuzusFirstMessage+Sequence2.LineID1")));
				lines.Add(new DialogInfo(LineID2, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneYuzusFirstMessage+Sequence2.LineID2")));
			}
		}
		
		/// <summary>
		/// Conversation played in both branches, always with Yuzu as the point-of-view character.
		/// </summary>
		[LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 002, Sequence 03")]
		public class Sequence3 : DialogSequence
		{
			public Sequence3(string povChar, bool povMirrored = false)
				: base(povChar, povMirrored) {}
			
			[Localizable(false), LocMetadata("Character", "Kiri")]
			public static string LineID1 = "Hey Yuzu! A little foxling told me that Inari finally gave you your first mission.";
			[Localizable(false), LocMetadata("Character", "Yuzu")]
			public static string LineID2 = "Yeah. It feels like it was just yesterday that we were both starting training.";
			[Localizable(false), LocMetadata("Character", "Kiri")]
			public static string LineID3 = "Yeah. Time flies when you have good company.";
			[Localizable(false), LocMetadata("Character", "Yuzu")]
			public static string LineID4 = "You know, all this talk about time really makes me think.";
			[Localizable(false), LocMetadata("Character", "Kiri")]
			public static string LineID5 = "It does? About what?";
			[Localizable(false), LocMetadata("Character", "Yuzu")]
			public static string LineID6 = "About how if I don't hurry, I won't have time to pack enough boiled eggs for the trip.";
			[Localizable(false), LocMetadata("Character", "Yuzu")]
			public static string LineID7 = "Anyhow, It was great seeing you, but I really need to get going. Bye!";
			
			/// <summary>
			/// Speakers alternate in the order written, except LineID6 and LineID7, which both
			/// belong to Yuzu and are added back to back.
			/// </summary>
			protected override void FillLines(List<DialogInfo> lines)
			{
				//Kiri
				lines.Add(new DialogInfo(LineID1, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneYuzusFirstMessage+Sequence3.LineID1")));
				//Yuzu
				lines.Add(new DialogInfo(LineID2, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneYuzusFirstMessage+Sequence3.LineID2")));
				//Kiri
				lines.Add(new DialogInfo(LineID3, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneYuzusFirstMessage+Sequence3.LineID3")));
				//Yuzu
				lines.Add(new DialogInfo(LineID4, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneYuzusFirstMessage+Sequence3.LineID4")));
				//Kiri
				lines.Add(new DialogInfo(LineID5, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneYuzusFirstMessage+Sequence3.LineID5")));
				//Yuzu
				lines.Add(new DialogInfo(LineID6, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneYuzusFirstMessage+Sequence3.LineID6")));
				lines.Add(new DialogInfo(LineID7, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneYuzusFirstMessage+Sequence3.LineID7")));
			}
		}
		
		/// <summary>
		/// Closing line, shown only when Kiri is the player.
		/// </summary>
		[LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 002, Sequence 04")]
		public class Sequence4 : DialogSequence
		{
			public Sequence4(string povChar, bool povMirrored = false)
				: base(povChar, povMirrored) {}
			
			[Localizable(false), LocMetadata("Character", "Kiri")]
			public static string LineID1 = "That’s not how I imagined that going at all…";
			
			protected override void FillLines(List<DialogInfo> lines)
			{
				//Kiri
				lines.Add(new DialogInfo(LineID1, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneYuzusFirstMessage+Sequence4.LineID1")));
			}
		}
		
		#endregion
		
		
		/// <summary>
		/// Returns to the overworld, passing false, after either branch.
		/// </summary>
		protected override void OnFinish()
		{
			//Finish scene
			ExitToOverworld(false);
		}
		
		public override IEnumerable<ISceneAction> Script()
		{
			Entity yuzu = Yuzu.GetEntity();
			Entity kiri = Kiri.GetEntity();
			
			// The two checks are separate ifs, but ActivePlayer can match only one of them, so at
			// most one opening runs.
			if (ActivePlayer == PlayerType.Yuzu)
			{
                // The camera is locked only in the Yuzu branch.
                LockCamera();
				yield return Dialogue(new Sequence1("Yuzu"));
			}
			
			if (ActivePlayer == PlayerType.Kiri)
				yield return Dialogue(new Sequence2("Kiri", true));
			
			// In both branches, Kiri walks to x 24 facing left at speed 1.35 before the shared
			// conversation.
			yield return MoveEntityTo(kiri, 24.0d, Direction.Left, 1.35);
			
			yield return Dialogue(new Sequence3("Yuzu"));
			
			// Yuzu leaves toward x 35 at the same speed, and the callback is handed to
			// MoveEntityTo.
			yield return MoveEntityTo(yuzu, 35.0d, Direction.Right, 1.35, e =>
			{
				//Turn around if Kiri is behind us
				if (kiri.X + 1.5d < yuzu.X && kiri.Mirror)
					kiri.Flip();
			});
			
			// Kiri's reaction emote after Yuzu runs off, played in both branches.
			yield return Emote(kiri, 1, 1.0d);
			
			// Kiri's closing thought appears only when she is the active player, so the Yuzu
			// branch ends on the emote.
			if (ActivePlayer == PlayerType.Kiri)
				yield return Dialogue(new Sequence4("Kiri"));
		}
	}
}
