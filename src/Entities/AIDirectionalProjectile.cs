/*
 * Moves an entity in a fixed straight line and kills it on any horizontal, vertical or slope
 * contact. The constructor or Reset stores the direction, turns off gravity and sets
 * PreserveSpeed. The coroutine then rewrites the speed on every tick, flipping X when the parent
 * is mirrored.
 */
using System.Collections.Generic;
using Franca;
using RalsaFen.Entities;

namespace RalsaFen.Entities
{
    public class AIDirectionalProjectile : BaseAI
    {
        public AIDirectionalProjectile(Entity parent, Vector2 direction) : base(parent)
        {
            CanGarbageFreeReset = true;
            // The constructor passes true so Init is skipped here; the public Reset overload does
            // call Init, so this AI can be reused with another parent.
            Reset(true, parent, direction);
        }

        Vector2 TravelDirection;

        public void Reset(Entity parent, Vector2 direction) => Reset(false, parent, direction);

        void Reset(bool fromConstructor, Entity parent, Vector2 direction)
        {
            if (fromConstructor is false)
                Init(parent);

            TravelDirection = direction;
            Parent.GravityScalar = 0;
            Parent.PreserveSpeed = true;
        }

        protected override IEnumerable<int> Routine()
        {
            while (true)
            {
                reset = false;

                do
                {
                    Parent.SpeedScalar = new(1, Parent.SpeedScalar.CustomScalar);
                    int mir = Parent.Mirror ? -1 : 1;

                    // Example: direction (1,0) on a mirrored parent gives SpeedX = 1 * -1 *
                    // 0.115625 / 2 / 4 = -0.014453125. The Y component is never mirrored.
                    Parent.SpeedX = TravelDirection.X * mir * 0.115625 / 2 / 4;
                    Parent.SpeedY = TravelDirection.Y * 0.115625 / 2 / 4;
                    yield return 1;

                } while (reset is false);
            }
        }

        public override void OnIntersectH(RectangleF source)
        {
            Parent.Die();
        }

        public override void OnIntersectV(RectangleF source)
        {
            Parent.Die();
        }

        public override void OnIntersectSlope(double slopeHeight)
        {
            Parent.Die();
        }
    }
}
