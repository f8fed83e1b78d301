/*
 * Runs one cutscene at a time and routes input to it. StartScene stores the scene's attribute
 * flags, calls Setup and starts a tween that raises transitionAlpha toward 1. While no transition
 * runs, Update pulls actions one at a time from the scene's Script enumerator, and PostRender
 * drops an action once it stops being active. When the script ends or a skip completes, Update
 * fades back toward 0 and calls Finish only when that fade ends.
 */
using RalsaFen;
using Franca;
using Franca.Easing;
using Franca.Localization;
using Franca.Tweening;
using RalsaFen.Dialogue;
using RalsaFen.Entities;
using EntityShim = RalsaFen.Entities.Entity;
using RalsaFen.Sprites;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using static Franca.Calc;
using RalsaFen.Maps;

namespace RalsaFen.Scenes {
	public class SceneManager : IModeInput {
		[Localizable(false, "Shown during cutscenes indicating how to skip them")]
		public static string SkipText = "[[SKIPSCENE]] to skip";
		public const double TransitionSeconds = 0.25;

		public Scene CurrentScene { get; private set; }
		public ISceneAction CurrentAction { get; private set; }
		/// <summary>
		/// Stays true through the fade-out, because CurrentScene is cleared when the fade starts
		/// but transitioning holds until it ends.
		/// </summary>
		public bool Active => CurrentScene != null || transitioning;
		public bool CanSkipWithBackButton => Active && !finishing && (CurrentScene == null || CurrentScene.CanSkip);

		private IEnumerator<ISceneAction> enumerator;
		/// <summary>
		/// finished is a request, set by the script ending or by a skip, that the next Update
		/// consumes. finishing marks the fade-out between that Update and Finish.
		/// </summary>
		private bool finished, finishing;
		private bool transitioning;
		private IBaseTween transition;
		private double transitionAlpha;
		private ScenePropertiesAttribute propsAttr;
		private Scene finishingScene;

		/// <summary>
		/// Back-button hold progress, from 0 to 1. skipperIncreased records whether this frame's
		/// BackButton added to it, so UpdateSkipper lets it decay only when the button wasn't held.
		/// </summary>
		private double skipperProgress;
		private bool skipperIncreased;
		private bool skipped;

		public void StartScene(Scene scene) {
			skipperProgress = 0;
			if (scene == null) {
				Console.WriteLine($"Warning! Tried to start null scene. Stack trace:");
				Console.WriteLine(Environment.StackTrace);
				return;
			}
			if (CurrentScene != null) {
				Console.WriteLine($"Warning! Starting scene of type {scene.GetType().FullName} aborted previous scene of type {CurrentScene.GetType().FullName}");
			}
			// A scene still fading out is finished now, before the new scene's properties are stored.
			if (finishing && transition != null) {
				transition.Cancel();
				transitioning = false;
				Finish(finishingScene);
			}

			propsAttr = scene.GetType().GetCustomAttribute<ScenePropertiesAttribute>(false);
			if (propsAttr != null) {
				if (propsAttr.ForceDefaultPlayerSprite && scene.Map != null) {
					foreach (var entity in scene.Map.Entities) {
						if (entity is Player player && player.IsPlayer) {
							player.SetDefaultCutsceneSprite();
						}
					}
				}
			}

			scene.Setup();

			// Starting from the current alpha means a scene started mid-fade slides in from where
			// the art already is, instead of jumping.
			transition = Tween.Double()
				.From(transitionAlpha)
				.To(1)
				.Duration(TransitionSeconds)
				.OnTick(v => transitionAlpha = v)
				.OnStart(() => transitioning = true)
				.OnFinish(() => transitioning = false)
				.Start();
			CurrentScene = scene;
			CurrentAction = null;
			enumerator = null;

			// For empty scenes, Finish runs within this same call.
			if (Core.AutoSkipCutscenes || scene.IsEmpty) {
				SkipCurrent();
			}
		}

		public void UpdateCamera(GameRenderer renderer) {
			if (CurrentAction != null) {
				CurrentAction.UpdateCamera(renderer);
			}
		}

		private void SkipCurrent() {
			if (transition != null) {
				transition.Cancel();
				transitioning = false;
			}
			if (CurrentScene != null) Finish(CurrentScene);
			CurrentScene = null;
			CurrentAction = null;
			enumerator = null;
		}

		/// <summary>
		/// Skip runs before Finish only for a skipped scene. Player state is restored at once when
		/// no mode change is pending; otherwise it is flagged on the Game.
		/// </summary>
		private void Finish(Scene scene) {
			Audio.StopVoiceOver();
			finishing = false;
			if (skipped) {
				skipped = false;
				scene.Skip();
			}
			scene.Finish();
			var restoreNow = Core.Container.NextMode == null;
			if (propsAttr != null) {
				if (propsAttr.ForceDefaultPlayerSprite) {
					if (Core.Container.NextMode == null) {
						RestoreNonCutsceneState(scene.Map, restoreNow);
					} else if (Core.CurrentMode is Game g) {
						g.RestoreNonCutscenePlayerState = true;
					}
				}
			}
			propsAttr = null;
		}

		public static void RestoreNonCutsceneState(MapInstance map, bool changeSprite) {
			if (map == null || map.Entities == null) return;
			foreach (var entity in map.Entities) {
				if (entity is Player player && player.IsPlayer) {
					player.RestoreNonCutsceneState(changeSprite);
				}
			}
		}

		public void Update() {
			if (finished) {
				var scene = CurrentScene;
				finishingScene = scene;
				finished = false;
				finishing = true;
				CurrentScene = null;
				CurrentAction = null;
				enumerator = null;

				// Fade out
				transition = Tween.Double()
					.From(transitionAlpha)
					.To(0.0)
					.Duration(TransitionSeconds)
					.OnTick(v => transitionAlpha = v)
					.OnStart(() => transitioning = true)
					.OnFinish(() => {
						transitioning = false;
						Finish(scene);
					})
					.Start();
			}
			if (!transitioning) {
				if (CurrentAction != null) {
					CurrentAction.Update();
				} else if (CurrentScene != null) {
					// The script is enumerated lazily on the first idle frame, so it runs after
					// Setup and after the fade-in.
					if (enumerator == null) enumerator = CurrentScene.Script().GetEnumerator();
					// A yielded null leaves CurrentAction null, so the next Update resumes the
					// script; this is how scripts wait one frame.
					if (!enumerator.MoveNext()) {
						finished = true;
					} else {
						CurrentAction = enumerator.Current;
						if (CurrentAction != null) CurrentAction.OnStart();
					}
				}
			}

			UpdateSkipper(ref skipperProgress, ref skipperIncreased, Time.RealElapsed);
		}

		public static void UpdateSkipper(ref double skipperProgress, ref bool skipperIncreased, TimeSpan elapsed) {
			// Drains at 2 per second, so a full bar empties 0.5 s after release; at 60 fps that is
			// about 0.033 per frame.
			if (!skipperIncreased) skipperProgress = Clamp(skipperProgress - elapsed.TotalSeconds * 2, 0, 1);
			skipperIncreased = false;
		}

		public void Render(SpriteBatch batch) {
			var kCrowd = Assets.Get<Texture>(AssetType.KabukiCrowd);
			var kCurt = Assets.Get<Texture>(AssetType.KabukiCurtains);
			if (kCrowd != null && kCurt != null && !Core.HideDialog) {
				batch.Begin(BatchSortMode.BackToFront, TextureFilter.Point, TextureWrap.Clamp, null);
				var ease = SineEase.Out;
				// At alpha 0 the crowd sits just below the screen and the curtains just above it;
				// at 1 both are fully on screen.
				var yCrowd = Lerp(Core.ScreenHeight, Core.ScreenHeight - kCrowd.Height, ease.Ease(transitionAlpha));
				var yCurt = Lerp(-kCurt.Height, 0, ease.Ease(transitionAlpha));
				batch.Draw(kCrowd, new Vector2(0, yCrowd), Color.White);
				batch.Draw(kCurt, new Vector2(0, yCurt), Color.White);
				batch.End();
			}
			CurrentAction?.Render(batch);
		}

		/// <summary>
		/// The action is ended after rendering so its last frame is still drawn; the next Update
		/// then advances the script.
		/// </summary>
		public void PostRender() {
			if (CurrentAction != null && !CurrentAction.IsActive) {
				CurrentAction.OnEnd();
				CurrentAction = null;
			}
		}

		public void RenderSkip(SpriteBatch batch) {
			RenderSkip(batch, CanSkipWithBackButton, ref skipperProgress, 0.5);
		}

		/// <summary>
		/// Centers the text, a space-wide gap and one square skipper frame, 14 pixels below the top
		/// of the crowd art.
		/// </summary>
		public static void RenderSkip(SpriteBatch batch, bool canSkipWithBackButton, ref double skipperProgress, double inactiveAlpha = 0.5) {
			var kCrowd = Assets.Get<Texture>(AssetType.KabukiCrowd);
			if (canSkipWithBackButton && !Core.HideUI) {
				var skipText = StringMacros.ProcessBinds(SkipText);
				var textSize = MainFont.Measure(skipText);

				var glyph = Core.MainFont.GetGlyphMetrics(' ');
				var skipper = Assets.Get<Texture>(AssetType.Skipper);
				var skipperHeight = skipper.Height;
				double alphaLeft = skipperProgress > 0 ? 1 : inactiveAlpha;

				var xLeft = (Core.ScreenWidth - (int)(textSize.Width + glyph.Width + skipperHeight)) / 2;
				var yLeft = Core.ScreenHeight - kCrowd.Height + 14;

				MainFont.Draw(skipText,
					new Vector2(xLeft, yLeft),
					Core.Colors.TextColor * alphaLeft,
					Core.Colors.TextStroke * alphaLeft);

				var skipperX = xLeft + textSize.Width + glyph.Width;
				var skipperY = yLeft;

				// Draw skipper hold progress bar
				var skipperFrames = skipper.Width / skipperHeight;
				var skipperFrame = Clamp((int)Lerp(0, skipperFrames, skipperProgress), 0, skipperFrames - 1);
				if (skipperProgress > 0) {
					batch.Begin(BatchSortMode.BackToFront, TextureFilter.Point, TextureWrap.Clamp, null);
					batch.DrawSrc(skipper,
						new RectangleF(skipperFrame * skipperHeight, 0, skipperHeight, skipperHeight),
						new Vector2(skipperX, skipperY), Color.White);
					batch.End();
				}
			}
		}

		/// <summary>
		/// Input goes to the current action if it takes input, but Active is returned regardless,
		/// so input stays captured during transitions.
		/// </summary>
		public virtual bool Accept(GameInput e) {
			(CurrentAction as ISceneActionInput)?.Accept(e);
			return Active;
		}

		public virtual bool AltButton(bool held, GameInput e) {
			(CurrentAction as ISceneActionInput)?.AltButton(held, e);
			return Active;
		}

		/// <summary>
		/// Each call while the button is held adds elapsed real time. Once the bar fills, the scene
		/// is marked finished and skipped, and Update starts its fade-out.
		/// </summary>
		public virtual bool BackButton(GameInput e, bool held) {
			if (IncreaseSkipper(CanSkipWithBackButton, ref skipperProgress, ref skipperIncreased, Time.RealElapsed)) {
				finished = true;
				skipped = true;
				Audio.StopVoiceOver();
			}
			return Active;
		}

		public virtual bool Cancel(GameInput e) {
			(CurrentAction as ISceneActionInput)?.Cancel(e);
			return Active;
		}

		public static bool IncreaseSkipper(bool canSkipWithBackButton, ref double skipperProgress, ref bool skipperIncreased, TimeSpan elapsed) {
			if (canSkipWithBackButton) {
				// Fills at 1.25 per second, so a continuous hold takes 0.8 s, which is about 48
				// calls if called every frame at 60 fps.
				skipperProgress = Clamp(skipperProgress + elapsed.TotalSeconds * 1.25, 0, 1);
				skipperIncreased = true;
				if (skipperProgress >= 1) {
					skipperProgress = 0;
					skipperIncreased = false;
					return true;
				}
			}
			return false;
		}

		public virtual bool MenuSpecial(GameInput e) {
			(CurrentAction as ISceneActionInput)?.MenuSpecial(e);
			return Active;
		}

		public virtual bool MainButton(bool held, GameInput e) {
			(CurrentAction as ISceneActionInput)?.MainButton(held, e);
			return Active;
		}

		public virtual bool Move(InputDirection dir, bool held, GameInput e) {
			(CurrentAction as ISceneActionInput)?.Move(dir, held, e);
			return Active;
		}

		public virtual bool Navigate(InputDirection dir, GameInput e) {
			(CurrentAction as ISceneActionInput)?.Navigate(dir, e);
			return Active;
		}

		public virtual bool OpenUrl(InputDevice device, GameInput e) {
			(CurrentAction as ISceneActionInput)?.OpenUrl(device, e);
			return Active;
		}

		public virtual bool SpecialButton(bool held, GameInput e) {
			(CurrentAction as ISceneActionInput)?.SpecialButton(held, e);
			return Active;
		}

		public virtual bool StartButton(GameInput e) {
			(CurrentAction as ISceneActionInput)?.StartButton(e);
			return Active;
		}

		public virtual bool KeyPress(KeyPress key) {
			(CurrentAction as ISceneActionInput)?.KeyPress(key);
			return Active;
		}
	}
}
