/*
 * Drives a pooled boulder by first handing each frame to an AIThrownByKasha set to fall downward.
 * On a frame where that sub-AI returns 0, a flagged landing jump plays the impact sounds, jumps,
 * turns off collision, sets a speed and starts the boulder rolling sideways. OnCollideV sets that
 * flag when the boulder hits something vertically while on the ground. Reset puts a reused boulder
 * back into its starting state without allocating.
 */
using System;
using System.Collections.Generic;
using Franca;

namespace RalsaFen.Entities
{
	public class AIBoulder : BaseAI
	{
		AIThrownByKasha thrown;
		bool jump = false;
		bool moving = false;
		/// <summary>
		/// Static, so every boulder shares it: when several land on the same game time, only the
		/// first plays the impact sounds.
		/// </summary>
		static TimeSpan lastFallSoundTime;

		public AIBoulder(Entity parent) : base(parent)
		{
			// Lets the pool reuse this AI through Reset(Entity) rather than building a new one.
			CanGarbageFreeReset = true;
			Reset(true, parent);
		}

		public void Reset(Entity parent)
		{
			Reset(false, parent);
		}

		void Reset(bool fromConstructor, Entity parent)
		{
			if(!fromConstructor) {
				Init(parent);
			}
			jump = false;
			moving = false;
			if(fromConstructor) {
				// Only the constructor allocates the sub-AI; later resets reuse it.
				thrown = new AIThrownByKasha(parent, Direction.Down);
			}
			else {
				thrown.Reset(parent, Direction.Down);
			}
		}

		protected override IEnumerable<int> Routine()
		{
			while(true) {
				reset = false;
				// The direction depends only on the parity of FixedRngHash: even rolls right, odd
				// rolls left.
				var dir = ((Parent.FixedRngHash & 1) == 0 ? InputDirection.Right : InputDirection.Left);
				do {
					var thrownRes = thrown.Tick();
					if(thrownRes == 0) {
						if(jump) {
							if(lastFallSoundTime != Time.Game) {
								lastFallSoundTime = Time.Game;
								Parent.PlaySoundIfVisible(AssetType.SfxSlam, 2, Player.GetRandomPitch(1.0, 0.2));
								Parent.PlaySoundIfVisible(AssetType.SfxRockSmash, 1, Player.GetRandomPitch(0.7, 0.2));
							}
							Parent.Jump(false);
							jump = false;
							Parent.CanCollide = false;
							// Divides the hash by int.MaxValue; for example, a hash of 1073741823
							// gives a horizontal scalar of about 0.5.
							Parent.SpeedScalar = new SpeedScalar(Parent.FixedRngHash / 2147483647.0, 1.0);
							moving = true;
						}
						if(moving)
							Parent.Move(dir);
					}
					// The inner loop runs until the inherited reset flag is set, and then a new
					// direction is chosen.
					yield return 1;
				} while(!reset);
			}
		}

		public override void OnCollideV(RectangleF source)
		{
			if(Parent.OnGround) {
				jump = true;
			}
		}
	}
}
