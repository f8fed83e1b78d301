/*
 * Runs a rideable boom barrel. With a rider, it wanders until it spots a player within 5 units,
 * pauses, then chases, turning toward the player. Stomping, kicking or chasing lights a 3 s fuse
 * that flashes the palette, ejects the rider at 1 s and destroys the barrel at zero or on a
 * horizontal intersection. Being carried cancels the fuse.
 */
using System;
using System.Collections.Generic;
using RalsaFen.Sprites;
using Franca;

namespace RalsaFen.Entities
{
	public class AIBoomBarrel : BaseAI
	{
		public AIBoomBarrel(Entity parent, bool walkOffLedgesDefault, double stealthEffectiveness, JVal json) : base(parent) {
			MeanderAI = new AIMeander(Parent, walkOffLedgesDefault, json);

			hasRider = true;
			wasKicked = false;

			speedScalar = Parent.SpeedScalar;

			defaultPalette = Parent.Pal;
			this.stealthEffectiveness = stealthEffectiveness;
		}

		protected override IEnumerable<int> Routine() {
			while (true) {
				if (wasKicked) {
					Parent.SpeedScalar = speedScalar * 2;
				}


				// Meandering pauses only during the wind-up between noticing the player and
				// chasing.
				if (wasKicked || hasRider && (!noticedPlayer || chasing)) {
					MeanderAI.Tick();
				}

				if (hasRider) {
					Entity player = Parent.Map.GetNearestPlayer(Parent.X, Parent.Y);

					if (!noticedPlayer && Spotter.CanSpot(Parent, player, 5, stealthEffectiveness, false)) {
						noticedPlayer = true;
						ChaseWindup = TimeSpan.FromSeconds(0.5);
					}

					if (noticedPlayer && !chasing) {
						ChaseWindup -= Time.GameElapsed;

						if (ChaseWindup <= TimeSpan.FromSeconds(0.5)) {
							((BoomBarrel) Parent).SawPlayer();
						}

						if (ChaseWindup <= TimeSpan.Zero) {
							chasing = true;
						}
					}

					if (chasing) {
						Parent.SpeedScalar = speedScalar * 1f;
						// The chase lights the fuse; Stomped ignores later calls while it is
						// burning, so calling it every frame does not restart it.
						Stomped();

						MeanderAI.Flip = (player.X > Parent.Position.X && Parent.Mirror) || (player.X < Parent.Position.X && !(Parent.Mirror));
						if (MeanderAI.Flip) {
							Parent.Flip();
						}
					}
				}

				if (Parent.CarriedByEntity != null) {
					triggered = false;
				}

				if (triggered) {
					fuseTimeLeft -= Time.GameElapsed;

					// ease goes from -0.5 at 3 s to 1 at zero, and squaring it makes the flashing
					// speed up as the fuse runs down.
					double ease = 1 - fuseTimeLeft.TotalSeconds / 2;
					bool on = Math.Abs(Math.Sin(16 * Calc.PI * Math.Max(ease * ease, 0))) < 0.5;

					Parent.Pal = Palette.GetPalette(on ? BoomBarrel.FlashPalette : BoomBarrel.NormalPalette);


					if (fuseTimeLeft <= TimeSpan.FromSeconds(1)) {
						((BoomBarrel) Parent).EjectRider();
					}

					if (fuseTimeLeft <= TimeSpan.Zero) {
						Parent.Die();
					}
				} else {
					Parent.Pal = defaultPalette;
				}

				yield return 1;
			}
		}

		public override void OnIntersectH(RectangleF source) {
			if (triggered) {
				Parent.Die();
			}
		}

		public void Kick() {
			Stomped();
			wasKicked = true;
			Parent.SpeedScalar = speedScalar * 2;
			// A kicked barrel gets a fresh meander with no JSON settings, keeping only the ledge
			// rule and current facing.
			MeanderAI = new AIMeander(Parent, MeanderAI.WalkOffLedges, JVal.Null) {
				Flip = Parent.Flipped
			};
		}

		public void RiderDead() {
			hasRider = false;
		}

		public void Stomped() {
			if (triggered) {
				return;
			}
			Parent.ResetAnimation();
			triggered = true;
			fuseTimeLeft = TimeSpan.FromSeconds(3.0);
		}

		private bool CanSee(Vector2 other) {
			Point origin = new Point(Calc.Floor(Parent.Position.X), Calc.Floor(Parent.Position.Y) - 1);
			Point target = new Point(Calc.Floor(other.X), Calc.Floor(other.Y) - 1);

			foreach (Point p in RayCaster.Cast(target, origin)) {
				if (Parent.Map.IsBlockingTile(p.X + 0.5, p.Y + 0.5)) {
					return false;
				}
			}
			return true;
		}

		private bool hasRider;
		private bool wasKicked;

		private bool triggered;

		private bool chasing;
		private bool noticedPlayer;
		private TimeSpan ChaseWindup;

		private TimeSpan fuseTimeLeft;

		private SpeedScalar speedScalar;

		private AIMeander MeanderAI;
		private Action OnStomped;

		private Palette defaultPalette;

		private double stealthEffectiveness;
	}
}
