/*
 * Drives an archer enemy as a per-frame coroutine. It wanders at reduced speed until the nearest
 * player is spotted or Chase forces a chase, then restores its speed and stays in chase mode. Both
 * phases fire on one shared timer. The static Shoot spawns a hidden arrow aimed near the nearest
 * player. FinishShot reveals that arrow, either at once or later through the archer parent's
 * StartShoot.
 */
using System;
using System.Collections.Generic;
using RalsaFen.Sprites;
using Franca;
using Coroutines;
using RalsaFen.Particles;

namespace RalsaFen.Entities
{
	public class AIArcher : BaseAI, IChaseAI {
		public double Inaccuracy = 1d;

		public AIArcher(Entity parent, double spotDist, AssetType alertSound, double stealthEffectiveness, bool facingMatters = true) : base(parent) {
			this.stealthEffectiveness = stealthEffectiveness;
			wanderAI = new AIWander(Parent);
			chaseAI = new AIChase(Parent, spotDist, alertSound, stealthEffectiveness, facingMatters);
			speedScalar = Parent.SpeedScalar;
			random = new RNG(Parent.FixedRngHash);
		}

		protected override IEnumerable<int> Routine() {
			// Starting the timer in the past makes the first shot come early. The interval is 1.5
			// s, so in an arena the first shot comes after 0.25–0.75 s; elsewhere it comes after
			// 1.0 s.
			TimeSpan shot = Time.Game;
			if (Parent.Map != null && Parent.Map.Parent.Arena) {
				// Randomized window
				shot -= TimeSpan.FromSeconds(0.75 + random.NextDouble() * 0.5);
			} else {
				// Grace period
				shot -= TimeSpan.FromSeconds(0.5);
			}

			Parent.SpeedScalar *= 0.67;
			forceChase = false;
			while (!forceChase) {
				Player player = Parent.Map.GetNearestPlayer(Parent.X, Parent.Y) as Player;
				if (Spotter.CanSpot(Parent, player, chaseAI.SpotDist, stealthEffectiveness, chaseAI.FacingMatters)) {
					break;
				}

				wanderAI.Tick();
				TryShoot(ref shot, player);
				yield return 1;
			}
			Parent.SpeedScalar = new SpeedScalar(speedScalar.BaseScalar, Parent.SpeedScalar.CustomScalar);

			while (true) {
				chaseAI.Tick();
				if (chaseAI.Target != null)
					TryShoot(ref shot, chaseAI.Target as Player);
				yield return 1;
			}
		}

		private void TryShoot(ref TimeSpan shot, Player player) {
			// Every time the interval elapses the timer restarts, even when the stealth roll
			// fails, so a missed roll still costs a full interval.
			if (Time.Game - shot >= TimeSpan.FromSeconds(ShootIntervalSeconds)) {
				double chance = 1d;
				if (player != null && player.Stealthed) {
					chance = player.GetStealthEffectiveness(stealthEffectiveness);
				}

				if (random.NextDouble() < chance) {
					Shoot();
				}
				shot = Time.Game;
			}
		}

		private void Shoot() {
			Shoot(Parent, random, Inaccuracy, 3d, ref arrow);
		}

		public static void Shoot(Entity parent, Random random, double inaccuracy, double baseHeight, ref Arrow arrow) {
			// The target is picked again here within distance 34, so it may differ from the player
			// that TryShoot rolled against; with nobody in range nothing fires.
			Player player = parent.Map.GetNearestPlayer(parent.X, parent.Y, 34d) as Player;
			if (player != null) {
				double distance = (parent.Position - player.Position).Length();
				double deviation = random.NextDouble();
				// The scatter is flattened vertically to a quarter and grows with distance. At 10
				// units with inaccuracy 1 and no stealth, the offset is up to a random unit vector
				// × 2; stealth triples it.
				Vector2 addDev = Vector2.Random(random) * new Vector2(1, 0.25);
				double baseDev = inaccuracy * (player.Stealthed ? 3 : 1);

				Vector2 target = player.Position + addDev * deviation * baseDev * (distance / 5);

				Rectangle rect = parent.GetHitbox();
				// A previous arrow that is still hidden is made visible before its reference is
				// overwritten.
				if (arrow != null)
					FinishShot(ref arrow);
				Direction dir = player.X < parent.X ? Direction.Left : Direction.Right;
				// The arrow spawns 0.4 of the sprite's width toward the side the player is on.
				Vector2 hitboxOffset = dir == Direction.Left ? new Vector2(parent.Sprite.SizeX * -0.4, 0) : new Vector2(parent.Sprite.SizeX * 0.4, 0);
				arrow = EntityPool.Get<Arrow>(JVal.Null, rect.CenterV2 / 16d + hitboxOffset);
				arrow.BaseHeight = baseHeight;
				arrow.Init(target);
				arrow.Visible = false;
				arrow.IsTemporary = true;
				Core.SpawnEntity(arrow);

				// Parents that are not IArcher have no shooting animation to wait for, so the
				// arrow is revealed immediately.
				if (parent is IArcher archer) {
					archer.StartShoot(dir);
				} else {
					FinishShot(ref arrow);
				}
			}
		}

		public void FinishShot() {
			FinishShot(ref arrow);
		}

		/// <summary>
		/// The arrow must be non-null here; the reference is cleared so the next Shoot does not
		/// touch this arrow again.
		/// </summary>
		public static void FinishShot(ref Arrow arrow) {
			arrow.Visible = true;
			arrow = null;
		}

		public void Chase(bool isChaseOrigin) {
			forceChase = true;
			chaseAI.Chase(isChaseOrigin);
		}

		bool IChaseAI.IsChasing => ((IChaseAI)chaseAI).IsChasing;


		private const double ShootIntervalSeconds = 1.5;

		private Arrow arrow;
		private AIWander wanderAI;
		private AIChase chaseAI;
		private SpeedScalar speedScalar;
		private Random random;
		private double stealthEffectiveness;
		private bool forceChase;
	}
}
