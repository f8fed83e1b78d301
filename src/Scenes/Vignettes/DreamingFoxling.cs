/*
 * A vignette that sets the Foxling actor emoting and activates FoxlingCrane with its AI cleared.
 * It fades in over 6 s, pans the actor held as cam left toward the foxling, then fades out over 3
 * s. cam is Yuzu, or the player nearest the origin when Yuzu is absent.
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

namespace RalsaFen.Scenes.Vignettes;

[ScenePropertiesAttribute(ForceDefaultPlayerSprite = true)]
public class DreamingFoxling : Scene {
		public DreamingFoxling() { }

		public override void Setup() {
			Foxling.GetEntity().Emote(new EmoteAnim(2, 0.67));

			var crane = Character.GetEntity("FoxlingCrane");
			crane.Activate();
			crane.SetAI(null);
		}

		public override IEnumerable<ISceneAction> Script() {
			var cam = Yuzu.GetEntity();
			var foxling = Foxling.GetEntity();
			if (cam == null) cam = Map.GetNearestPlayer(0, 0, double.MaxValue);

			{
				// Fade in
				var fadeTime = TimeSpan.FromSeconds(6);
				var fadeElapsed = TimeSpan.Zero;
				while (true) {
					fadeElapsed += Time.RealElapsed;
					SetAlpha(Calc.Alpha(fadeElapsed, fadeTime));
					if (fadeElapsed >= fadeTime) break;
					yield return null;
				}
			}

			yield return Pause(5.5);
			var camXTo = foxling.X + 7;
			// Moves cam left at 3.25 units per real second until it is 7 units right of the
			// foxling, then snaps to that x. For example, starting 13.5 units right leaves 6.5
			// units, about 2 s.
			while (cam.X > camXTo) {
				yield return null;
				cam.X -= Time.RealElapsed.TotalSeconds * 3.25;
			}
			cam.X = camXTo;
			yield return Pause(6.5);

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
