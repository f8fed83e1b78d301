/*
 * Runs a thrown phase and a meandering phase on one entity: each tick the thrown AI ticks, and the
 * meander AI ticks only when the thrown AI returns 0. The constructor creates both sub-AIs; the
 * public Reset re-initialises this AI and resets the same sub-AIs for pooled reuse.
 */
using System.Collections.Generic;
using RalsaFen.Sprites;
using Franca;

namespace RalsaFen.Entities {
	public class AISkull : BaseAI {
		private AIThrownByKasha thrown;
		private AIMeander meander;

		public AISkull(Entity parent, int direction, bool walkOffLedgesDefault, JVal json, double speedScalar = 0) : base(parent) {
			CanGarbageFreeReset = true;

			Reset(true, parent, direction, walkOffLedgesDefault, json, speedScalar);
		}

		public void Reset(Entity parent, int direction, bool walkOffLedgesDefault, JVal json, double speedScalar = 0) {
			Reset(false, parent, direction, walkOffLedgesDefault, json, speedScalar);
		}

		private void Reset(bool fromConstructor, Entity parent, int direction, bool walkOffLedgesDefault, JVal json, double speedScalar = 0) {
			if(!fromConstructor) {
				Init(parent);
			}

			if(fromConstructor) {
				meander = new AIMeander(parent, walkOffLedgesDefault, json, speedScalar);
				thrown = new AIThrownByKasha(parent, direction);
			} else {
				meander.Reset(parent, walkOffLedgesDefault, json, speedScalar);
				thrown.Reset(parent, direction);
			}
		}

		/// <summary>
		/// Setting reset ends the inner loop and restarts the outer one.
		/// </summary>
		protected override IEnumerable<int> Routine() {
			while(true) {
				reset = false;

				do {
					int thrownState = thrown.Tick();
					if(thrownState == 0) {
						meander.Tick();
					}

					yield return 1;
				} while(!reset);
			}
		}

		/// <summary>
		/// Horizontal collisions reach the meander AI only while on the ground.
		/// </summary>
		public override void OnCollideH(RectangleF source) {
			if(Parent.OnGround) {
				meander.OnCollideH(source);
			}
		}
	}
}
