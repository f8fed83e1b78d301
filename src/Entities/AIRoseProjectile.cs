/*
 * Sends a projectile bouncing along the ground in its facing direction: it multiplies the parent's
 * speed scalar by 4, sets gravity to 0.67, bounces with a fixed upward speed on every landing, and
 * kills the parent on any horizontal intersection. Reset reapplies the same setup after Init.
 */
using System.Collections.Generic;
using Franca;

namespace RalsaFen.Entities
{
    public class AIRoseProjectile : BaseAI
    {
        public AIRoseProjectile(Entity parent) : base(parent)
        {
            CanGarbageFreeReset = true;
            Reset(true, parent);
        }

        public void Reset(Entity parent)
        {
            Reset(false, parent);
        }

        private void Reset(bool fromConstructor, Entity parent)
        {
            if (!fromConstructor)
            {
                Init(parent);
            }
            // Multiplies the current scalar, so the result depends on the value the parent held
            // before this call.
            Parent.SpeedScalar *= 4;
            Parent.GravityScalar = 0.67;
        }

        protected override IEnumerable<int> Routine()
        {
            while (true)
            {
                reset = false;
                // A small downward speed is set at the start of each run, before the first move.
                Parent.SpeedY = 0.0066125;
                do
                {
                    if (Parent.Mirror)
                    {
                        Parent.Move(InputDirection.Left);
                    }
                    else
                    {
                        Parent.Move(InputDirection.Right);
                    }
                    yield return 1;
                } while (!reset);
            }
        }

        public override void OnIntersectH(RectangleF source)
        {
            Parent.Die();
        }

        public override void OnLand()
        {
            Parent.SpeedY = -0.042981250000000006;
        }
    }
}
