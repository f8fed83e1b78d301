/*
 * Alternates the parent between idling and walking in its facing direction. The first idle lasts 1
 * to 3 s, and later idles and walks each last 0.5 to 1.5 s. Each walk starts with an even chance
 * of flipping. A missing floor ahead, an entity touch or a horizontal collision raises stop.
 */
using System;
using System.Collections.Generic;
using Franca;

namespace RalsaFen.Entities
{
	public class AIWander : BaseAI
	{
		public const double IdleSecondsFixed = 1;
		public const double IdleSecondsRandom = 2;
		public const double WanderSecondsFixed = 1;
		public const double WanderSecondsRandom = 2;
		
		private bool moving;
		private bool stop;
		private RNG random;
		
		public AIWander(Entity parent) : base(parent) {
			random = new RNG(parent.FixedRngHash);
		}

		protected override IEnumerable<int> Routine()
		{
			TimeSpan nextMoveTime = Time.Game + TimeSpan.FromSeconds(IdleSecondsFixed + random.NextDouble() * IdleSecondsRandom);
			TimeSpan nextIdleTime = TimeSpan.Zero;
			while (true) {
				if (!HasFloor()) {
					stop = true;
				}
				// A stop starts no idle: nextMoveTime is already past, so the same iteration
				// begins a new walk and may flip, rerolling each tick at a ledge.
				if (stop) {
					stop = false;
					moving = false;
				}
				if (moving) {
					if (Time.Game >= nextIdleTime) {
						moving = false;
						nextMoveTime = Time.Game + TimeSpan.FromSeconds(0.5 + random.NextDouble());
					}
				}
				else if (Time.Game >= nextMoveTime) {
					moving = true;
					nextIdleTime = Time.Game + TimeSpan.FromSeconds(0.5 + random.NextDouble());
					if (random.NextDouble() < 0.5) Parent.Flip();
				}

				if (moving) {
					if (Parent.Mirror)
						Parent.Move(InputDirection.Left);
					else
						Parent.Move(InputDirection.Right);
				}
					
				yield return 1;
			}
		}

		/// <summary>
		/// Tests whether any nearby collision rectangle contains a point 0.33 below the feet at the
		/// box's leading edge.
		/// </summary>
		private bool HasFloor() {
			Parent.GetCollisionInfo(out Rectangle hb, out RectangleF box, out var feet);

			hb = hb.Inflate(0, 0, 0, 1);

			var horiz = Parent.Mirror ? box.Left : box.Right;
			var vert = feet.Bottom + 0.33;

			var hitCheck = false;
			foreach (var block in Physics.GetCollisions(Parent.Map, hb, Parent, Parent.IsPlayer(), (float) Parent.Z,
				false, 0, 0, default)) {
				if (block.Rect.Contains(horiz, vert))
					hitCheck = true;
			}

			return hitCheck;
		}
		
		public virtual void OnTouchEnt(Entity ent) {
			stop = true;
		}

		public override void OnCollideH(RectangleF source) {
			stop = true;
		}
	}
}
