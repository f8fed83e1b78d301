/*
 * Plays the Kiri-mode cutscene in which Yuzu reaches the elemental prison. Setup stages Kiri
 * beside Yuzu, frames Yuzu and Akko and powers every orb. Script runs a first conversation, brings
 * Kamino in for a second, and drops an Oni from above with a slam, a camera shake and an emote.
 * OnFinish hands play to Yuzu: it advances portal realm 104 once as Kiri and once after swapping
 * to Yuzu, records progress flags, and switches to the final fight map with the FinaleKiriIsDown
 * scene. Sequence1 and Sequence2 hold the two conversations' text and voice lookups.
 */
using System;
using System.Collections.Generic;
using Franca;
using Franca.Easing;
using Franca.Localization;
using RalsaFen;
using RalsaFen.Dialogue;
using RalsaFen.Entities;
using RalsaFen.Maps;

namespace RalsaFen.Scenes.MainScript {
	[SceneProperties(ForceDefaultPlayerSprite = true)]
	public class YuzuArrivesattheElementalPrisonKiriMode : Scene {
		public override string MapFile => "elemental-prison";

		public override PlayerType? RequiredPlayer => PlayerType.Kiri;

		public override void Setup() {
			Entity akko = Akko.GetEntity();
			Entity kiri = Kiri.GetEntity();
			Entity yuzu = Yuzu.GetEntity();
			// Centers on the midpoint of Yuzu and Akko. For Yuzu at (10, 20) and Akko at (30, 20),
			// the camera centers on (20, 20).
			CenterCameraOn((yuzu.Position + akko.Position) / 2);
			kiri.Face(Direction.Left);
			// Kiri stands 4 units to the right of Yuzu on the same Y, already turned left toward
			// her.
			kiri.X = yuzu.X + 4;
			kiri.Y = yuzu.Y;
			yuzu.Face(kiri);
			yuzu.Visible = true;
			// All five orb states are passed as Powered.
			ElementalPrison.Initialize(Map, true, EleOrbState.Powered, EleOrbState.Powered, EleOrbState.Powered, EleOrbState.Powered, EleOrbState.Powered);
			PlayMusic(AssetType.MusThemeKiri);
		}

		public override IEnumerable<ISceneAction> Script() {
			Entity akko = Akko.GetEntity();
			Entity kiri = Kiri.GetEntity();
			Entity yuzu = Yuzu.GetEntity();
			// Kamino is fetched here, but he is only made visible after the first conversation.
			Entity kamino = Kamino.GetEntity();

			yield return Dialogue(new Sequence1("Yuzu"));

			//Kamino drops the Oni
			PlayMusic(AssetType.MusOniCrisis);
			kamino.Visible = true;
			// Kamino walks to 7 units left of Yuzu, facing right, and then the other three
			// characters turn toward him.
			yield return MoveEntityTo(kamino, yuzu.X - 7, Direction.Right, null);
			akko.Face(kamino);
			yuzu.Face(kamino);
			kiri.Face(kamino);
			// The camera moves to a point 2 units right of Kamino before his lines begin.
			yield return MoveCamera(kamino.Position + new Vector2(2, 0), true, 1);
			yield return Dialogue(new Sequence2("Kamino"));
			// The Oni appears 5 units left of Kamino, with a Y 15 less than his. The two tweens
			// below carry it to exactly Kamino's Y.
			Oni oni = new Oni(Map.MakeEntID(), JVal.Null, new Vector2(kamino.X - 5, kamino.Y - 15));
			// Turning collision off and setting the gravity scale to zero leave the Oni's Y under
			// the control of the tweens alone until it lands.
			oni.CanCollide = false;
			oni.GravityScalar = 0;
			// The normal animation speed is kept here and restored after the landing.
			double oniAnimSpeed = oni.AnimSpeed;
			oni.AnimSpeed = 0; //Hack so it doesn't jump to end of anim when setting the animation progress
			Core.SpawnEntity(oni);
			// First stage is a linear lerp over 1.5 seconds from Kamino's Y minus 15 to Kamino's Y
			// minus 10.25, which moves the Oni 4.75 units. A 0.5 second hold follows.
			double oniFrom = oni.Y;
			double oniTo = kamino.Y - 10.25d;
			yield return Pause(1.5, false, a => { oni.Y = Calc.Lerp(oniFrom, oniTo, a); });
			yield return Pause(0.5);
			// Both lambdas capture these same two variables, so they are reassigned only after the
			// first tween's Pause has finished. The second stage then covers the last 10.25 units
			// in 0.85 seconds with a circular ease-in, which starts slowly and speeds up into the
			// impact.
			oniFrom = oni.Y;
			oniTo = kamino.Y;
			yield return Pause(0.85, false, a => { oni.Y = Calc.Lerp(oniFrom, oniTo, CircleEase.In.Ease(a)); });
			// Once the Oni has landed, collision and the saved animation speed are restored and
			// ResetAnimation is called.
			oni.CanCollide = true;
			oni.AnimSpeed = oniAnimSpeed;
			oni.ResetAnimation();
			Audio.PlaySound(AssetType.SfxSlam, 2, 0.85);
			// The shake has strength 3, uses the core shake frequency and lasts two seconds.
			Camera.Shake.Start(3, Core.CamShakeFrequency, TimeSpan.FromSeconds(2));
			yield return Pause(0.5);
			yield return Emote(oni, 1, 1);
		}

		protected override void OnFinish() {
			// This portal-realm advance runs while Kiri is still the player. The same advance runs
			// again after the swap to Yuzu, and each call is followed by the flag naming who went
			// to the prison.
			new AdvanceToPortalRealm(104).Finish();

			Core.GameState.Flags.Add("Kiri to Elemental Prison");
			Core.GameState.SwapPlayer(PlayerType.Yuzu, false);
			new AdvanceToPortalRealm(104).Finish();
			Core.GameState.Flags.Add("Yuzu to Elemental Prison");
			// All three flags and the swap to Yuzu are in place before ChangeScene runs.
			Core.GameState.Flags.Add("Oni final fight active");
			ChangeScene(Assets.Get<Map>(AssetType.MapFinalFightYuzu), new FinaleKiriIsDown());
		}

		/// <summary>
		/// Holds the text for the first conversation. Each static field is one line, with its
		/// speaker given in the LocMetadata attribute.
		/// </summary>
		[LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 064, Sequence 01")]
		public class Sequence1 : DialogSequence {
			[Localizable(false), LocMetadata("Character", "Kiri")]
			public static string LineID1 = "So that’s what happened. I’ve been collecting the elemental keys to help free Akko.";
			[Localizable(false), LocMetadata("Character", "Kiri")]
			public static string LineID2 = "Along the way, she and I got... close.";
			[Localizable(false), LocMetadata("Character", "Yuzu")]
			public static string LineID3 = "You're friends now?";
			[Localizable(false), LocMetadata("Character", "Kiri")]
			public static string LineID4 = "Well, actually…";
			[Localizable(false), LocMetadata("Character", "Akko")]
			public static string LineID5 = "We’re going on a date once we get back to the village!";
			[Localizable(false), LocMetadata("Character", "Yuzu")]
			public static string LineID6 = "That's…";
			[Localizable(false), LocMetadata("Character", "Yuzu")]
			public static string LineID7 = "Amazing! I’m so happy for you two!";
			[Localizable(false), LocMetadata("Character", "Kiri")]
			public static string LineID8 = "You aren’t jealous?";
			[Localizable(false), LocMetadata("Character", "Yuzu")]
			public static string LineID9 = "No. You’re my best friends, and I’m really glad that you found each other.";
			[Localizable(false), LocMetadata("Character", "Kiri")]
			public static string LineID10 = "You are?";
			[Localizable(false), LocMetadata("Character", "Yuzu")]
			public static string LineID11 = "Yeah. On my quest I looked at how I’d been acting, and I’m sorry if I led you two on a bit.";
			[Localizable(false), LocMetadata("Character", "Akko")]
			public static string LineID12 = "Led us on?";
			[Localizable(false), LocMetadata("Character", "Yuzu")]
			public static string LineID13 = "Yeah. I realized that I was sending you both mixed signals.";
			[Localizable(false), LocMetadata("Character", "Yuzu")]
			public static string LineID14 = "I was afraid that you wouldn’t be my friends anymore if you realized I wasn’t interested in dating you.";
			[Localizable(false), LocMetadata("Character", "Kiri")]
			public static string LineID15 = "You’d never lose my friendship, Yuzu.";
			[Localizable(false), LocMetadata("Character", "Akko")]
			public static string LineID16 = "Or mine! So who do you want to date, if it's not either of us?";
			[Localizable(false), LocMetadata("Character", "Yuzu")]
			public static string LineID17 = "Nobody. It’s not something I think that I‘ll ever want, and this quest helped me realize that that’s okay.";

			public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }

			/// <summary>
			/// Adds the 17 lines in spoken order, repeating the speaker from each field's Character
			/// metadata. The voice key is the type's full name, a dot and the field name.
			/// </summary>
			protected override void FillLines(List<DialogInfo> lines) {
				lines.Add(new DialogInfo(LineID1, "Kiri", Assets.VO.GetFile(typeof(Sequence1).FullName + "." + nameof(LineID1))));
				lines.Add(new DialogInfo(LineID2, "Kiri", Assets.VO.GetFile(typeof(Sequence1).FullName + "." + nameof(LineID2))));
				lines.Add(new DialogInfo(LineID3, "Yuzu", Assets.VO.GetFile(typeof(Sequence1).FullName + "." + nameof(LineID3))));
				lines.Add(new DialogInfo(LineID4, "Kiri", Assets.VO.GetFile(typeof(Sequence1).FullName + "." + nameof(LineID4))));
				lines.Add(new DialogInfo(LineID5, "Akko", Assets.VO.GetFile(typeof(Sequence1).FullName + "." + nameof(LineID5))));
				lines.Add(new DialogInfo(LineID6, "Yuzu", Assets.VO.GetFile(typeof(Sequence1).FullName + "." + nameof(LineID6))));
				lines.Add(new DialogInfo(LineID7, "Yuzu", Assets.VO.GetFile(typeof(Sequence1).FullName + "." + nameof(LineID7))));
				lines.Add(new DialogInfo(LineID8, "Kiri", Assets.VO.GetFile(typeof(Sequence1).FullName + "." + nameof(LineID8))));
				lines.Add(new DialogInfo(LineID9, "Yuzu", Assets.VO.GetFile(typeof(Sequence1).FullName + "." + nameof(LineID9))));
				lines.Add(new DialogInfo(LineID10, "Kiri", Assets.VO.GetFile(typeof(Sequence1).FullName + "." + nameof(LineID10))));
				lines.Add(new DialogInfo(LineID11, "Yuzu", Assets.VO.GetFile(typeof(Sequence1).FullName + "." + nameof(LineID11))));
				lines.Add(new DialogInfo(LineID12, "Akko", Assets.VO.GetFile(typeof(Sequence1).FullName + "." + nameof(LineID12))));
				lines.Add(new DialogInfo(LineID13, "Yuzu", Assets.VO.GetFile(typeof(Sequence1).FullName + "." + nameof(LineID13))));
				lines.Add(new DialogInfo(LineID14, "Yuzu", Assets.VO.GetFile(typeof(Sequence1).FullName + "." + nameof(LineID14))));
				lines.Add(new DialogInfo(LineID15, "Kiri", Assets.VO.GetFile(typeof(Sequence1).FullName + "." + nameof(LineID15))));
				lines.Add(new DialogInfo(LineID16, "Akko", Assets.VO.GetFile(typeof(Sequence1).FullName + "." + nameof(LineID16))));
				lines.Add(new DialogInfo(LineID17, "Yuzu", Assets.VO.GetFile(typeof(Sequence1).FullName + "." + nameof(LineID17))));
			}
		}

		/// <summary>
		/// Holds the text for Kamino's confrontation, which Script plays from Kamino's point of
		/// view.
		/// </summary>
		[LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 064, Sequence 02")]
		public class Sequence2 : DialogSequence {
			[Localizable(false), LocMetadata("Character", "Kamino")]
			public static string LineID1 = "I fear that I must interrupt this touching little moment.";
			[Localizable(false), LocMetadata("Character", "Kamino")]
			public static string LineID2 = "It wouldn’t do to let you ruin all my hard work, after all.";
			[Localizable(false), LocMetadata("Character", "Kiri")]
			public static string LineID3 = "You! You’ve been the villain behind this all along!";
			[Localizable(false), LocMetadata("Character", "Kamino")]
			public static string LineID4 = "Oh no, Kiri. I’m the hero, the one who stopped your reign of terror.";
			[Localizable(false), LocMetadata("Character", "Kamino")]
			public static string LineID5 = "It is such a shame that I was too late to save poor little Yuzu and Akko.";
			[Localizable(false), LocMetadata("Character", "Kiri")]
			public static string LineID6 = "We’ll stop you!";
			[Localizable(false), LocMetadata("Character", "Kamino")]
			public static string LineID7 = "You’ll try, but I’ve brought an old friend of yours…";

			public Sequence2(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }

			/// <summary>
			/// Adds the seven lines in spoken order, looking up each voice file the same way as
			/// Sequence1.
			/// </summary>
			protected override void FillLines(List<DialogInfo> lines) {
				lines.Add(new DialogInfo(LineID1, "Kamino", Assets.VO.GetFile(typeof(Sequence2).FullName + "." + nameof(LineID1))));
				lines.Add(new DialogInfo(LineID2, "Kamino", Assets.VO.GetFile(typeof(Sequence2).FullName + "." + nameof(LineID2))));
				lines.Add(new DialogInfo(LineID3, "Kiri", Assets.VO.GetFile(typeof(Sequence2).FullName + "." + nameof(LineID3))));
				lines.Add(new DialogInfo(LineID4, "Kamino", Assets.VO.GetFile(typeof(Sequence2).FullName + "." + nameof(LineID4))));
				lines.Add(new DialogInfo(LineID5, "Kamino", Assets.VO.GetFile(typeof(Sequence2).FullName + "." + nameof(LineID5))));
				lines.Add(new DialogInfo(LineID6, "Kiri", Assets.VO.GetFile(typeof(Sequence2).FullName + "." + nameof(LineID6))));
				lines.Add(new DialogInfo(LineID7, "Kamino", Assets.VO.GetFile(typeof(Sequence2).FullName + "." + nameof(LineID7))));
			}
		}
	}
}
