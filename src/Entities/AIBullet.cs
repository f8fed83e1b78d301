/*
 * Moves a projectile in a straight horizontal line by a fixed step per physics tick, with optional
 * sine-wave bobbing on Y whose amplitude comes from "flyDistance" in the entity data. PhysicsTick
 * snaps the entity back to basePosition before stepping X. PostPhysicsTick then records that
 * result as the new base before adding the wave, so wave offsets never accumulate. Reset calls
 * Init, and Routine reinitialises the wave clock and base each time it sees the reset flag.
 */
using System;
using System.Collections.Generic;
using Franca;
using RalsaFen.Maps;

namespace RalsaFen.Entities
{
    public class AIBullet : BaseAI
    {
        public double VerticalMovement;
        public Vector2 LastPhysicsPos { get; protected set; }

        private TimeSpan totalElapsed;
        private Vector2 basePosition;
        
        public AIBullet(Entity parent, JVal data, double defaultVerticalMovement = 0) : base(parent)
        {
            CanGarbageFreeReset = true;

            // A missing or non-number flyDistance falls through to defaultVerticalMovement; a
            // number returns early.
            if (data.IsObject)
            {
                if (data.ContainsKey("flyDistance"))
                {
                    if (data["flyDistance"].IsNumber)
                    {
                        VerticalMovement = (double) data["flyDistance"];
                        return;
                    }
                }
            }

            VerticalMovement = defaultVerticalMovement;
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
        }

        protected override IEnumerable<int> Routine()
        {
            while (true)
            {
                reset = false;
                LastPhysicsPos = Parent.Position;
                totalElapsed = TimeSpan.Zero;
                // Starts the wave clock at a per-entity negative offset: FixedRngHash is scaled to
                // the range 0 to 2π, then divided by SpeedScalar (1 when it is zero), so different
                // entities begin at different points of the wave.
                totalElapsed -= TimeSpan.FromSeconds((double) Parent.FixedRngHash / uint.MaxValue * Math.PI * 2 / (Parent.SpeedScalar == 0 ? 1 : Parent.SpeedScalar));
                basePosition = Parent.Position;

                do
                {
                    yield return 1;
                } while (!reset);
            }
        }
        
        public override void PhysicsTick(TimeSpan elapsed)
        {
            LastPhysicsPos = Parent.Position;
            Parent.Position = basePosition;
            if (Parent.Mirror) Parent.X -= 0.021679687500000003 * Parent.SpeedScalar;
            else Parent.X += 0.021679687500000003 * Parent.SpeedScalar;
        }
        

        public override void PostPhysicsTick(TimeSpan elapsed)
        {
            basePosition = Parent.Position;
            // Only a positive amplitude bobs; at zero or below, Y is untouched and the wave clock
            // stays still.
            if (VerticalMovement > 0)
            {
                totalElapsed += elapsed;
                Parent.Y += Math.Sin(totalElapsed.TotalSeconds * Parent.SpeedScalar * 1.25) * VerticalMovement;
            }
        }
    }
}
