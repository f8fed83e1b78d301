/*
 * Plays a cave cutscene as one coroutine: Script yields scene actions frame by frame while Yuzu
 * walks in, the Oni appears, and Yuzu is knocked back along a hand-built arc. YuzuHit advances
 * that arc once per frame through a YuzuHitState passed by ref. It also slows Time.GameScale,
 * which Script restores to 1 afterwards. AkkoFigment then fades Akko's appearance in and out
 * twice, restarting emotes through a callback on each frame. OnFinish always moves on to the
 * cave-outside map with the next cutscene, and fades only when the scene was not skipped.
 */
using System;
using System.Collections.Generic;
using RalsaFen.Dialogue;
using RalsaFen.Entities;
using RalsaFen.Maps;
using RalsaFen.Particles;
using RalsaFen.Scenes;
using RalsaFen.Sprites;
using RalsaFen.Transitions;
using Franca;
using Franca.Easing;
using Franca.Localization;
using Timestamp = System.TimeSpan;
using Duration = System.TimeSpan;

namespace RalsaFen.Scenes.MainScript
{
	/// <summary>
	/// Cutscene that requires Yuzu as the player; Setup hides Kiri, so only Yuzu, the Oni and later
	/// Akko take part.
	/// </summary>
	[SceneProperties(ForceDefaultPlayerSprite = true)]
	public class CutsceneOniCrisispt2inthecave : Scene
	{
		public override string MapFile => "oni-cave-inside";
		
		public override PlayerType? RequiredPlayer => PlayerType.Yuzu;
		
		public override void Setup()
		{
			//Setup
			Kiri.GetEntity().Visible = false;
		}
		
		#region Eyes
		
		/// <summary>
		/// Frame-to-frame progress of the knockback; because it is a struct, YuzuHit takes it by
		/// ref so that flag and timestamp changes survive between frames.
		/// </summary>
		private struct YuzuHitState
		{
			public double TargetX;
			public double FromX;
			public double FromY;
			public double Height;
			
			public Timestamp HitStart;
			public Duration HitDuration;
			public Timestamp OniAnimStart;
			public Duration SlowDuration;
			public Timestamp SlowStart;
			/// <summary>
			/// Stays false until 0.35 s of game time after OniAnimStart; once set, YuzuHit runs the
			/// arc phase.
			/// </summary>
			public bool YuzuHit;
			public bool Done;
			
			/// <summary>
			/// Each HitNPlayed flag makes its bounce sound fire once, even though its threshold
			/// stays passed on every later frame.
			/// </summary>
			public bool Hit2Played;
			public bool Hit3Played;
			public bool Hit4Played;
			public bool Hit5Played;
		}
		
		#region Lines
		
		[LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 005, Sequence 01")]
		public class Sequence1 : DialogSequence
		{
			public Sequence1(string povChar, bool povMirrored = false)
				: base(povChar, povMirrored) {}
			
			[Localizable(false), LocMetadata("Character", "Yuzu")]
			public static string LineID1 = "This is mushroom heaven!";
			
			/// <summary>
			/// The voice file key is built from the nested type name plus the field name, so
			/// renaming the class or the field means updating this string as well.
			/// </summary>
			protected override void FillLines(List<DialogInfo> lines)
			{
				//Yuzu
				lines.Add(new DialogInfo(LineID1, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneOniCrisispt2inthecave+Sequence1.LineID1")));
			}
		}
		
		[LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 005, Sequence 02")]
		public class Sequence2 : DialogSequence
		{
			public Sequence2(string povChar, bool povMirrored = false)
				: base(povChar, povMirrored) {}
			
			[Localizable(false), LocMetadata("Character", "Yuzu")]
			public static string LineID1 = "Uh-oh! You’re not a delicious mushroom…";
			
			protected override void FillLines(List<DialogInfo> lines)
			{
				//Yuzu
				lines.Add(new DialogInfo(LineID1, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneOniCrisispt2inthecave+Sequence2.LineID1")));
			}
		}
		
		#endregion
		
		/// <summary>
		/// Coroutine for one appear-and-vanish: it fades alpha in over 2 s of real time, holds for
		/// duration, fades out over 1.5 s, then waits until both Akko and the Oni stop emoting.
		/// emote is called on every frame so it can restart emotes that have ended.
		/// </summary>
		private IEnumerable<ISceneAction> AkkoFigment(Entity akko, Entity oni, Duration duration, IEasing bounceEaseIn, IEasing bounceEaseOut, Action emote)
		{
			emote();
			double fadeAlpha = 0.0d;
			var time = Time.Real;
			while (fadeAlpha < 1.0d) //FIGMENT!
			{
				emote();
				fadeAlpha = Calc.Alpha(Time.Real - time, TimeSpan.FromSeconds(2.0d), true);
				// Raising the eased value to the power 1.5 keeps the early part of the fade-in
				// darker; for example, an eased 0.5 becomes about 0.35.
				SetAlpha(Math.Pow(bounceEaseIn.Ease(fadeAlpha), 1.5));
				yield return null;
			}
			
			yield return Pause(duration, false, a => emote());
			
			fadeAlpha = 0.0d;
			time = Time.Real;
			while (fadeAlpha < 1.0d)
			{
				emote();
				fadeAlpha = Calc.Alpha(Time.Real - time, TimeSpan.FromSeconds(1.5d), true);
				SetAlpha(1.0d - bounceEaseOut.Ease(fadeAlpha));
				yield return null;
			}
			// Forces alpha to exactly 0 in case the last eased sample stopped short of it.
			SetAlpha(0.0d);
			while (akko.IsEmoting || oni.IsEmoting)
				yield return null;
		}
		
		#endregion
		
		/// <summary>
		/// The transition plays only when the scene was not skipped, but the scene change below
		/// happens either way.
		/// </summary>
		protected override void OnFinish()
		{
			//Transition
			if (!WasSkipped)
				TransitionOut(new FadeTransition(true, 0.01d) { TransitionPauseTime = TimeSpan.FromSeconds(1.5d), NextTransition = new FadeTransition(false, 3.0d) });
			
			//Go to next scene regardless of skipping
			ChangeScene(Assets.Get<Map>(AssetType.MapOniCaveOutside), new CutsceneAkkosCharmpt1());
		}
		
		public override IEnumerable<ISceneAction> Script()
		{
			RalsaFen.Entities.Entity yuzu = Yuzu.GetEntity();
			
			yield return MoveEntityTo(yuzu, 12.25d, Direction.Right);
			yield return Dialogue(new Sequence1("Yuzu"));
			
			yuzu.Emote(new EmoteAnim(3, TimeSpan.FromSeconds(-1.0d))); //Confused Emote
			// Continues once the emote ends or becomes permanently frozen, so a held emote cannot
			// stall the script.
			while (yuzu.IsEmoting && !yuzu.IsEmotePermaFrozen)
				yield return null;
			
			//Summon the Oni
			Oni oni = (Oni)Character.GetEntity("Oni");
			// The loop below polls IsLurking, so the script goes on only once the Oni has fully
			// come out.
			oni.Delurk(false);
			while (oni.IsLurking)
				yield return null;
            
            yuzu.Emote(new EmoteAnim(4, TimeSpan.FromSeconds(-1.0d))); //Startled Emote
            
            PlayMusic(AssetType.MusOniCrisis);
            
            while (yuzu.IsEmoting && !yuzu.IsEmotePermaFrozen)
				yield return null;
			yield return Dialogue(new Sequence2("Yuzu"));
            
            //Play Oni animation
			yield return Emote(oni, 1, 1.0d);
			
			oni.Emote(new EmoteAnim(3, 0.67));
			
			// Yuzu is thrown 9 units left and up to 3.5 units off her starting Y over 3 s of game
			// time, while game speed eases toward 0.67 over 1 s of real time.
			YuzuHitState hitState = new YuzuHitState()
			{
				FromX = yuzu.X,
				FromY = yuzu.Y,
				TargetX = yuzu.X - 9.0d,
				Height = 3.5d,
				HitDuration = TimeSpan.FromSeconds(3.0d),
				OniAnimStart = Time.Game,
				SlowDuration = TimeSpan.FromSeconds(1.0d),
				SlowStart = Time.Real
			};
			
			// YuzuHit must run from the start of the Oni's emote because it measures the 0.35 s
			// strike delay itself; the second loop keeps the arc going after the emote has ended.
			while (oni.IsEmoting)
			{
				YuzuHit(yuzu, ref hitState);
				yield return null;
			}
			
			while (!hitState.Done)
			{
				YuzuHit(yuzu, ref hitState);
				yield return null;
			}
			
			oni.Emote(new EmoteAnim(1, 1.0d));
			
			Timestamp time = Time.Real;
			double fadeAlpha = 0.0d;
			BounceEase bounceEaseOut = new BounceEase(1, 3.0);
			
			yield return Pause(0.5d);
			
			// This fade is driven by real time over 3.6 s, so it is not affected by the slowed
			// GameScale.
			while (fadeAlpha < 1.0d) //FIGMENT!
			{
				fadeAlpha = Calc.Alpha(Time.Real - time, TimeSpan.FromSeconds(3.6d), true);
				SetAlpha(1.0d - bounceEaseOut.Ease(fadeAlpha));
				yield return null;
			}
			SetAlpha(0.0d);
			
			//Prepare for Akko's arrival
			Time.GameScale = 1.0d;
			yield return Pause(3.0d);
			
			Entity akko = Akko.GetEntity();
			akko.Visible = true;
			// Synchronizes the two animations and returns the speeds that the emote callback then
			// uses, so both loops stay in step each time they restart.
			akko.Sprite.SynchronizeAnims(AnimType.Emote2, false, oni.Sprite, AnimType.Emote4, false, out double akkoEmoteSpeed, out double oniEmoteSpeed);
			
			var enumerator = AkkoFigment(akko, oni, TimeSpan.FromSeconds(1.5d), SineEase.Out, SineEase.In, () =>
			{
				if (!akko.IsEmoting || !oni.IsEmoting)
				{
					akko.Emote(new EmoteAnim(2, akkoEmoteSpeed)); //Sinister Emote
					oni.Emote(new EmoteAnim(4, oniEmoteSpeed)); //Startled Emote
				}
			}).GetEnumerator();
			// Forwards every action of the inner coroutine so the scene runner handles it as part
			// of Script.
			while (enumerator.MoveNext())
				yield return enumerator.Current;
			
			yield return Pause(2.0d, false);
			
			enumerator = AkkoFigment(akko, oni, TimeSpan.FromSeconds(0.67d), SineEase.Out, bounceEaseOut, () =>
			{
				if (!akko.IsEmoting)
				{
					akko.Emote(new EmoteAnim(3, 1.0d));
					Audio.PlaySound(AssetType.SfxShoot, 0.4, 1.0d);
					
					// The missile starts offset 0.875 along X and -1.125 along Y from Akko's
					// position.
					ParticleRef missile = ParticlePool.Get(Assets.Get<ISprite>(AssetType.ParticleAkkoMissile), akko.Position + new Vector2(0.875d, -1.125d), true, true);
					missile.Value.Velocity = new Vector2(1.0d, -1.0d);
					missile.Value.Updater = p =>
					{
						// Each update moves the missile 0.125 along X and -0.125 along Y (velocity
						// (1, -1) times 0.125). Once its X passes a point 1.25 short of the Oni,
						// it is removed and replaced by a poof.
						if (p.Position.X > oni.X - 1.25d)
						{
							p.Dead = true;
							Core.SpawnParticle(AssetType.ParticleAkkoMissilePoof, p.Position, true);
						}
						else
						{
							p.Position += p.Velocity * 0.125d;
						}
					};
					Core.SpawnParticle(missile);
				}
				if (!oni.IsEmoting)
					oni.Emote(new EmoteAnim(2, 1.0d));
			}).GetEnumerator();
			while (enumerator.MoveNext())
				yield return enumerator.Current;
			yield return Pause(2.0d, false);
		}
		
		/// <summary>
		/// Called once per frame. It first waits for the Oni's strike moment, then drives Yuzu's
		/// position, animation, hit sounds and game speed until both the arc and the slowdown are
		/// complete.
		/// </summary>
		private void YuzuHit(Entity yuzu, ref YuzuHitState state)
		{
			if (state.YuzuHit)
			{
				// The slowdown is timed in real time because game time itself is being scaled
				// here.
				bool slowDone = Calc.Alpha(Time.Real - state.SlowStart, state.SlowDuration) >= 1.0d;
				Time.GameScale = Calc.Lerp(1.0d, 0.67d, Calc.Alpha(Time.Real - state.SlowStart, state.SlowDuration));
				
				double alpha = Calc.Alpha(Time.Game - state.HitStart, state.HitDuration);
				bool hitDone = alpha >= 1.0d;
				
				// X moves linearly over the whole hit, while Y follows the two phases below.
				yuzu.X = Calc.Lerp(state.FromX, state.TargetX, alpha);
				
				// ease-out first, then do bounce-out
				if (alpha <= 0.33d)
				{
					// In the first third, the offset from FromY grows by sine ease-out to the full
					// Height.
					alpha /= 0.33d;
					yuzu.Y = state.FromY - SineEase.Out.Ease(alpha) * state.Height;
				}
				
				else
				{
					yuzu.AnimOverride = AnimType.Emote6;
					// The remaining two thirds are remapped to 0..1. For example, an overall alpha
					// of 0.665 gives (0.665 - 0.33) / 0.67 = 0.5, which plays the first bounce
					// sound.
					alpha -= 0.33d;
					alpha /= 1.0d - 0.33d;
					yuzu.Y = state.FromY - (1.0d - BounceEase.Out.Ease(alpha)) * state.Height;
					
					if (alpha >= 0.5d && !state.Hit2Played)
					{
						state.Hit2Played = true;
						Audio.PlaySound(AssetType.SfxHit, 2.0d);
					}
					
					if (alpha >= 0.8d && !state.Hit3Played)
					{
						state.Hit3Played = true;
						Audio.PlaySound(AssetType.SfxHit, 2.0d);
					}
					
					if (alpha >= 0.95d && !state.Hit4Played)
					{
						state.Hit4Played = true;
						Audio.PlaySound(AssetType.SfxHit, 1.6d);
					}
					
					if (alpha >= 1.0d && !state.Hit5Played)
					{
						state.Hit5Played = true;
						Audio.PlaySound(AssetType.SfxHit, 1.0d);
					}
				}
				
				if (hitDone)
					yuzu.AnimOverride = AnimType.Emote7; //Landing on the ground
				
				// Done needs both the arc and the slowdown to finish, so Script's wait covers
				// whichever lasts longer.
				if (hitDone && slowDone)
				{
					state.Done = true;
				}
			}
			else if (Time.Game - state.OniAnimStart >= TimeSpan.FromSeconds(0.35d))
			{
				// At the moment of impact this applies Hitstop with 10, then records HitStart in
				// game time as the start of the arc.
				Hitstop.Stop(10);
				Audio.PlaySound(AssetType.SfxHit2, 2.0d);
				
				state.YuzuHit = true;
				state.HitStart = Time.Game;
				
				yuzu.AnimOverride = AnimType.Emote5; //Flying in the air
			}
		}
	}
}
