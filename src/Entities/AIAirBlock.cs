/*
 * Gives an air block spring behaviour, and bang behaviour too when the parent is a BangBlock with
 * a non-empty SpawnType. Every update tick and physics tick is passed to the bang part first and
 * then the spring part. Bonk and Pressed calls, and the spring read-outs, are sent on to the
 * matching part.
 */
using System;
using System.Collections.Generic;
using Franca;

namespace RalsaFen.Entities
{
	public class AIAirBlock : BaseAI, IBangAI, ISpringAI
	{
		public AIAirBlock(Entity parent) : base(parent)
		{
			Spring = new AISpring(parent);
			var bang = parent as BangBlock;
			// Bang stays null for any parent that isn't a BangBlock or whose SpawnType is empty,
			// so every bang call below checks for null first.
			if(bang != null && !bang.SpawnType.IsNullOrEmpty()) {
				Bang = new AIBang(parent, true);
			}
		}

		protected override IEnumerable<int> Routine()
		{
			while(true) {
				if(Bang != null)
					Bang.Tick();
				Spring.Tick();
				// Yields one per frame, so both parts advance once each frame.
				yield return 1;
			}
		}

		public override void PhysicsTick(TimeSpan elapsed)
		{
			if(Bang != null) {
				Bang.PhysicsTick(elapsed);
			}
			Spring.PhysicsTick(elapsed);
		}

		#region interface stuff

		//BANG
		public void Bonk(Entity bonkSource)
		{
			// Without a bang part, a bonk is ignored.
			if(Bang != null) {
				Bang.Bonk(bonkSource);
			}
		}
		public AIBang Bang { get; private set; }

		//SPRING
		public void Pressed(Entity ent)
		{
			Spring.Pressed(ent);
		}

		public AISpring Spring { get; private set; }

		/// <summary>
		/// These forward the spring's current state so callers see it through the ISpringAI
		/// interface.
		/// </summary>
		public bool Springing { get { return Spring.Springing; } }
		public double SpringAlpha { get { return Spring.SpringAlpha; } }
		public double SpringHeight { get { return Spring.SpringHeight; } }
		public double LastSpringHeight { get { return Spring.LastSpringHeight; } }

		#endregion
	}
}
