/*
 * Drives a simple wandering entity: Routine moves it in its facing direction only while airborne,
 * and PhysicsTick starts random hops from the ground.
 */
using System;
using System.Collections.Generic;

namespace RalsaFen.Entities {
    public class AIFlop : BaseAI {

        private Franca.RNG random;

        public AIFlop(Entity parent) : base(parent) {
            // Mixing in the parent's FixedRngHash gives entities with different hashes different
            // sequences under the same game seed.
            random = new Franca.RNG(unchecked(Core.GetPseudoRandomGameSeed() ^ parent.FixedRngHash));
        }

        protected override IEnumerable<int> Routine() {
            while (true) {
                if (!Parent.OnGround) {
                    if (Parent.Mirror) {
                        Parent.Move(InputDirection.Left);
                    } else {
                        Parent.Move(InputDirection.Right);
                    }
                }
                yield return 1;
            }
        }

        public override void PhysicsTick(TimeSpan elapsed) {
            // Each grounded call has a 2% chance to hop. Half of the hops turn around first, and
            // the jump's vertical speed is scaled to between 25% and 100%.
            if (Parent.OnGround && random.NextDouble() < 0.02) {
                if (random.NextDouble() < 0.5) {
                    Parent.Flip();
                }
                Parent.DoJump();
                Parent.SpeedY *= random.NextDouble() * 0.75 + 0.25;
            }
        }

        public override RalsaFen.Sprites.ISpriteFrame GetTex(RalsaFen.Sprites.AnimState animState, bool carrying) {
            return Parent.Sprite.GetMoving(animState, carrying);
        }

    }

}
