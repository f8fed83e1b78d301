/*
 * Moves a KiteNinja in a slow, eased drift around the spot where its routine starts, and throws
 * toward the player's octant on a fixed interval. Routine sets the drift origin and reseeds the
 * generator, and PickNewOffset chooses each new point. Both share lerpTime, fromPos and toPos.
 * When reset is set, the outer loop starts over, so the path repeats from the new origin.
 */
namespace RalsaFen.Entities
{
    using System;
    using System.Collections.Generic;
    using Franca;
    using Franca.Easing;
    using RalsaFen.Scenes;
    using RalsaFen;

    /// <summary>
    /// Controls KiteNinja shots in a timed orbit, always facing the player
    /// </summary>
    public class AIKiteNinja : BaseAI
    {
        public double ShootSeconds;

        private TimeSpan floatTime;

        private Vector2 kiteOrigin;

        private Vector2 fromPos, toPos;
        private TimeSpan lerpTime;

        private LFSR random;

        public AIKiteNinja(Entity parent, double shootSeconds)
            : base(parent)
        {
            this.CanGarbageFreeReset = true;
            this.ShootSeconds = shootSeconds;
            parent.GravityScalar = 0; // KiteNinja has no gravity
            this.random = new LFSR(32, (uint)parent.FixedRngHash);
            this.floatTime = TimeSpan.FromSeconds(2.5);
        }

        protected override IEnumerable<int> Routine()
        {
            while (true)
            {
                this.reset = false;
                // Reseeding from FixedRngHash gives the same sequence of drift angles after every
                // reset.
                this.random.Reset(32, (uint)this.Parent.FixedRngHash);

                var elapsed = TimeSpan.Zero; // We don't use Game.GameTime because this TimeSpan is passed around to different Entities
                var shootSeconds = TimeSpan.FromSeconds(this.ShootSeconds);

                this.kiteOrigin = this.Parent.Position;

                // With both ends at the origin, the first PickNewOffset snaps to the origin and
                // drifts out from there.
                this.toPos = this.fromPos = this.kiteOrigin;

                PickNewOffset();

                while (true)
                {
                    elapsed += Time.GameElapsed;

                    // When it's time to throw, throw!
                    if (elapsed >= shootSeconds)
                    {
                        // Keeps the overshoot; for example, 2.1 s elapsed with a 2 s interval
                        // leaves 0.1 s toward the next throw.
                        elapsed = TimeSpan.FromTicks(elapsed.Ticks % shootSeconds.Ticks); // Will preserve excess time

                        // Face player
                        var direction = Entity.GetPlayerOctant(this.Parent);
                        this.Parent.Face(direction);

                        // Throw with corrected direction
                        var kite = this.Parent as IKiteNinja;

                        if (kite != null)
                            kite.Throw(Entity.GetPlayerOctant(Parent));
                    }

                    // Lerping logic
                    this.lerpTime += Time.GameElapsed;

                    if (this.lerpTime >= this.floatTime)
                        PickNewOffset();

                    // The factor of 1.67 makes each drift finish after about 1.5 s of the 2.5 s
                    // float time. The kite then holds still until the next offset.
                    var alpha = Calc.Clamp(this.lerpTime.Alpha(this.floatTime, false) * 1.67, 0.0, 1.0);

                    this.Parent.Position = Vector2.Lerp(this.fromPos, this.toPos, SineEase.InOut.Ease(alpha));

                    yield return 1;

                    if (this.reset)
                        break;

                    // Reading ShootSeconds again each frame lets changes to the field apply to the
                    // next check.
                    shootSeconds = TimeSpan.FromSeconds(this.ShootSeconds);
                }
            }
        }

        private void PickNewOffset()
        {
            this.lerpTime = TimeSpan.FromTicks(this.lerpTime.Ticks % this.floatTime.Ticks);

            // Snaps to the previous target so any unfinished drift does not leave a gap.
            this.Parent.Position = this.toPos;

            // Maps the full unsigned 32-bit range onto an angle from 0 to 2π.
            var rads = this.random.Shift() / 4294967295d * 2 * (float)Math.PI;
            var unit = VectorMath.RotateVector(Vector2.UnitX, rads);

            this.fromPos = this.toPos;
            this.toPos = this.kiteOrigin + unit * 0.35;
        }
    }
}
