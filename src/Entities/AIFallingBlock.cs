/*
 * Makes a block that shakes while a player stands on it and falls once that has lasted a second.
 * PhysicsTick clears Anchoring and adds the step time; OnAnchor raises Anchoring again when a
 * player touches it. A frame the routine sees without Anchoring resets AnchorTime to zero, so only
 * unbroken contact reaches the fall.
 */
using System;
using System.Collections.Generic;
using RalsaFen.Sprites;
using Franca;

namespace RalsaFen.Entities
{
	public class AIFallingBlock : BaseAI {
		public AIFallingBlock(Entity parent) : base(parent) { }


		protected override IEnumerable<int> Routine() {
			while (true) {
				if (Anchoring) {
					// A new shake offset, one of eight unit directions from a shared shift
					// register, is set every 12 frames.
					if (physicsTicks++ == 0) {
						Vector2 offset;
						uint shakeVal = shake.Shift() % 8;
						switch (shakeVal) {
							case 0: offset = -Vector2.UnitX; break;
							case 1: offset = new Vector2( -1, -1 ); break;
							case 2: offset = -Vector2.UnitY; break;
							case 3: offset = new Vector2( 1, -1 ); break;
							case 4: offset = Vector2.UnitX; break;
							case 5: offset = new Vector2( 1, 1 ); break;
							case 6: offset = Vector2.UnitY; break;
							case 7: offset = new Vector2( -1, 1 ); break;
							default: offset = -Vector2.UnitX; break;
						}
						Parent.RenderOffset = offset;
					}

					if (physicsTicks >= 12) {
						physicsTicks = 0;
					}

					if (Parent is IFallingBlock fallBlock) {
						fallBlock.FallState(FallingBlockState.Shaking);
					}
				} else {
					// Cancel
					AnchorTime = TimeSpan.Zero;
					Parent.RenderOffset = Vector2.Zero;
					if (Parent is IFallingBlock fallBlock) {
						fallBlock.FallState(FallingBlockState.None);
					}
				}

				// Once a second of contact has built up, the block gets physics, stops colliding
				// and drops its physics volume.
				if (AnchorTime >= TimeSpan.FromSeconds(1)) {
					Parent.ApplyPhysics = true;
					Parent.RenderOffset = Vector2.Zero;
					Parent.CanCollide = false;
					if (Parent is IFallingBlock fallBlock) {
						fallBlock.HasPhysicsVolume = false;
					}
					break;
				}
				yield return 1;
			}

			// The block waits one frame after physics is enabled before it reports Falling.
			yield return 1;
			while (true) {
				if (Parent is IFallingBlock fallBlock) {
					fallBlock.FallState(FallingBlockState.Falling);
				}

				yield return 1;
			}
		}
		public override void PhysicsTick(TimeSpan elapsed) {
			if (Parent.ApplyPhysics) {
				// No longer anchoring
				return;
			}

			Anchoring = false;
			AnchorTime += elapsed;
		}

		public void OnAnchor(Entity ent) {
			if (Parent.ApplyPhysics) {
				// No longer anchoring
				return;
			}

			// Only Player entities whose IsPlayer is true count as anchoring.
			if (!(ent is Player player && player.IsPlayer)) {
				return;
			}

			Anchoring = true;
		}

		public bool Anchoring { get; protected set; }
		public TimeSpan AnchorTime { get; protected set; }

		private int physicsTicks;

		private static LFSR shake = new LFSR(4, 0b1U);
	}
}
