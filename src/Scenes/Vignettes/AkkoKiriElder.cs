/*
 * A scripted vignette using the Akko, Yuzu (held as kiri), Elder and Assistant actors, with
 * sprites swapped in Setup. It fades in over 7 s, reveals the first two, and walks the assistant
 * in. It then walks three actors right in parallel while easing each one's y and z toward its own
 * depth. Last it sends the assistant off, plays emotes and fades out. Each movement callback
 * clamps its walk at the target and zeroes speed there.
 */
using Franca;
using RalsaFen.Sprites;
using System;
using System.Collections.Generic;
using static Franca.Calc;
using EntityShim = RalsaFen.Entities.Entity;
using PlayerShim = RalsaFen.Entities.Player;
using RalsaFen.Entities;
using static Franca.Easing.Interpolator;
using Vector2 = Franca.Vector2;
using Easing = Franca.Easing;

namespace RalsaFen.Scenes.Vignettes;

/// <summary>
/// Makes SceneManager give players their default cutscene sprite at start and restore their state
/// when the scene finishes.
/// </summary>
[ScenePropertiesAttribute(ForceDefaultPlayerSprite = true)]
public class AkkoKiriElder : Scene {
		public AkkoKiriElder() {
		}

		public override void Setup() {
			var akko = Akko.GetEntity();
			var kiri = Yuzu.GetEntity();
			kiri.SetSprite(Assets.Get<ISprite>(AssetType.KiriSprite));

			var assistant = Character.GetEntity("Assistant");
			var elder = Elder.GetEntity();
			elder.SetSprite(Assets.Get<ISprite>(AssetType.ElderSprite));

			akko.HasDropShadow = kiri.HasDropShadow = assistant.HasDropShadow = elder.HasDropShadow = false;
		}

		public override IEnumerable<ISceneAction> Script() {
			var akko = Akko.GetEntity();
			var kiri = Yuzu.GetEntity();
			var elder = Elder.GetEntity();
			var assistant = Character.GetEntity("Assistant");

			{
				// Fade in
				var fadeTime = TimeSpan.FromSeconds(7);
				var fadeElapsed = TimeSpan.Zero;
				while (true) {
					fadeElapsed += Time.RealElapsed;
					SetAlpha(Calc.Alpha(fadeElapsed, fadeTime));
					if (fadeElapsed >= fadeTime) break;
					yield return null;
				}
			}
			akko.Visible = true;
            yield return Pause(0.33);
            kiri.Visible = true;

			// The move targets one unit past the stop x so the assistant reaches it; the callback
			// pins it at 7.5.
			double assistantFromY = assistant.Y, assistantFromX = assistant.X, assistantStopX = 7.5;
			yield return Pause(0.75);
			yield return MoveEntityTo(assistant, assistantStopX - 1, Direction.Left, 0.8, e => {
				if (e.X <= assistantStopX) {
					e.SpeedX = 0;
					e.X = assistantStopX;
				}
				var d = assistantFromX - assistantStopX;
				// f runs from 0 to 1 as the assistant nears x 7.5. For example, starting at x
				// 15.5, f is 0.5 at x 11.5, and that eased value sets y and z.
				var f = 1.0 - Clamp((assistant.X - assistantStopX) / d, 0, 1);
				assistant.Y = assistant.Z = Lerp(assistantFromY, 11, Easing.SineEase.Out.Ease(f));
			});
			yield return Pause(1);

			double kiriFromX = kiri.X, kiriFromY = kiri.Y, kiriToY = 7.5;
			double akkoFromX = akko.X, akkoFromY = akko.Y, akkoToY = 9;
			double guestsToX = 9.25;
			assistantFromY = assistant.Y; assistantFromX = assistant.X; double assistantToX = 12;
			// Akko and kiri walk to the same x, 9.25, at different speeds, each easing y and z to
			// its own target with a sine in-out curve.
			var tasks = new List<Actions.ParallelActionInfo>() {
				new Actions.ParallelActionInfo(new Actions.MoveEntityTo(kiri, guestsToX, Direction.Right, 0.65, e => {
					if (e.X >= guestsToX) {
						e.X = guestsToX;
						e.SpeedX = e.SpeedY = e.SpeedZ = 0;
					}
					var d = guestsToX - kiriFromX;
					var f = Clamp((kiri.X - kiriFromX) / d, 0, 1);
					kiri.Z = kiri.Y = Lerp(kiriFromY, kiriToY, Easing.SineEase.InOut.Ease(f));
				})),
				new Actions.ParallelActionInfo(new Actions.MoveEntityTo(akko, guestsToX, Direction.Right, 0.7, e => {
					if (e.X >= guestsToX) {
						e.X = guestsToX;
						e.SpeedX = e.SpeedY = e.SpeedZ = 0;
					}
					var d = guestsToX - akkoFromX;
					var f = Clamp((akko.X - akkoFromX) / d, 0, 1);
					akko.Z = akko.Y = Lerp(akkoFromY, akkoToY, Easing.SineEase.InOut.Ease(f));
				})),
				new Actions.ParallelActionInfo(new Actions.MoveEntityTo(assistant, assistantToX, Direction.Right, 0.85, e => {
					if (e.X >= assistantToX) {
						e.X = assistantToX;
						e.SpeedX = e.SpeedY = e.SpeedZ = 0;
					}
					var d = assistantToX - assistantFromX;
					var f = Clamp((assistant.X - assistantFromX) / d, 0, 1);
					assistant.Z = assistant.Y = Lerp(assistantFromY, 9.25, Easing.SineEase.InOut.Ease(f));
				}))
			};
			yield return new Actions.ParallelActions(tasks);
			yield return Pause(0.67);
			assistant.Face(akko);
			yield return Pause(0.67);

			// The exit leg starts where the parallel walk left the assistant and ends at x 18.5,
			// after which the assistant is hidden.
			assistantFromY = assistant.Y; assistantFromX = assistant.X; assistantToX = 18.5;
			yield return MoveEntityTo(assistant, assistantToX, Direction.Right, 0.85, e => {
				if (e.X >= assistantToX) {
					e.X = assistantToX;
					e.SpeedX = e.SpeedY = e.SpeedZ = 0;
				}
				var d = assistantToX - assistantFromX;
				var f = Clamp((assistant.X - assistantFromX) / d, 0, 1);
				assistant.Z = assistant.Y = Lerp(assistantFromY, 13, Easing.SineEase.Out.Ease(f));
			});
			assistant.Visible = false;
			yield return Pause(1.2);

			// The elder's emote is cleared with default only after Akko's emote action returns, so
			// the two overlap.
			elder.Emote(new EmoteAnim(1, 1));
			yield return Pause(1);
			yield return Emote(akko, 1, 1);
			elder.Emote(default);
			yield return Emote(kiri, 1, 1.2);

			{
				// Fade out
				var fadeTime = TimeSpan.FromSeconds(3);
				var fadeElapsed = TimeSpan.Zero;
				while (true) {
					fadeElapsed += Time.RealElapsed;
					SetAlpha(1 - Calc.Alpha(fadeElapsed, fadeTime));
					yield return null;
				}
			}
        }

		public override bool CanSkip => false;
		public override bool CanSuppress => false;
	}
