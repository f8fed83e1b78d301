/*
 * Walks the parent forward each tick, left when mirrored and right otherwise, and turns it around
 * after a horizontal collision or, when WalkOffLedges is false, at the edge of a floor. OnCollideH
 * and the ledge check only raise the pending flip flag; Routine applies it on its next tick before
 * moving, then calls OnFlip. The public Reset reuses an existing instance for a new parent by
 * reinitialising it through Init, while the constructor skips Init because the parent was already
 * passed to the base constructor.
 */
using Franca;

namespace RalsaFen.Entities
{
    public class AIMeander : BaseAI
    {
        public const double DefaultMeanderSpeedScalar = 0.5;

        private bool flip;

        public AIMeander(Entity parent, bool walkOffLedgesDefault, JVal json, double speedScalar = 0) : base(parent)
        {
            CanGarbageFreeReset = true;
            FlipOnGroundOnly = true;
            Reset(true, parent, walkOffLedgesDefault, json, speedScalar);
        }

        public void Reset(Entity parent, bool walkOffLedgesDefault, JVal json, double speedScalar = 0)
        {
            Reset(false, parent, walkOffLedgesDefault, json, speedScalar);
        }

        private void Reset(bool fromConstructor, Entity parent, bool walkOffLedgesDefault, JVal json, double speedScalar = 0)
        {
            if (!fromConstructor)
            {
                Init(parent);
            }

            // A speedScalar of 0 selects DefaultMeanderSpeedScalar, which is 0.5; the parent's
            // existing custom scalar is carried over into the new SpeedScalar.
            Parent.SpeedScalar = new SpeedScalar(speedScalar == 0 ? DefaultMeanderSpeedScalar : speedScalar, (double)Parent.SpeedScalar.CustomScalar);
            WalkOffLedges = walkOffLedgesDefault;
            FlipOnTouch = true;

            // The map data overrides the default only when it is an object holding a boolean
            // walkOffLedges.
            if (json.IsObject && json.ContainsKey("walkOffLedges"))
                if (json["walkOffLedges"].IsBool)
                    WalkOffLedges = (bool)json["walkOffLedges"];

        }

        protected override System.Collections.Generic.IEnumerable<int> Routine()
        {
            while (true)
            {
                // The inner loop keeps walking until the reset flag is raised; the outer loop then
                // clears the flag and starts again.
                reset = false;
                do
                {
                    // Ledge detection runs only while the parent is on the ground, so falling or
                    // jumping never triggers a turn by itself.
                    if (!WalkOffLedges && Parent.OnGround && !HasFloor()) flip = true;
                    if (flip)
                    {
                        flip = false;
                        Parent.Flip();
                        OnFlip?.Invoke(Parent);
                    }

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


        /// <summary>
        /// Probes one point just below the leading edge, taken at the left or right of the current
        /// bounds and 0.33 below the bottom of the previous bounds, and reports whether any
        /// collision in the box inflated by 1 contains it. A null parent or map counts as having no
        /// floor.
        /// </summary>
        public static bool HasFloor(Entity parent, bool left = false)
        {

            if (parent == null || parent.Map == null) return false;

            parent.GetCollisionInfo(out var rect, out var bounds, out var prevBounds);

            rect = rect.Inflate(1);

            var x = left ? bounds.Left : bounds.Right;
            var y = prevBounds.Bottom + 0.33;

            var ret = false;

            foreach (var tile in Physics.GetCollisions(parent.Map, rect, parent, parent.IsPlayer(), (float)parent.Z))
            {
                if (tile.Rect.Contains(x, y))
                {
                    ret = true;
                    break;
                }

            }

            return ret;
        }

        /// <summary>
        /// Mirrored entities move left, so their left edge is the leading one.
        /// </summary>
        private bool HasFloor() => AIMeander.HasFloor(Parent, Parent.Mirror);

        public override void OnCollideH(RectangleF source)
        {
            // In midair the flip is ignored unless FlipOnGroundOnly is off.
            if (Parent.OnGround || !FlipOnGroundOnly) flip = true;
        }

        public bool WalkOffLedges { get; set; }
        public bool FlipOnTouch { get; set; }

        public bool Flip { get => flip; set => flip = value; }
        public System.Action<Entity> OnFlip { get; set; }

        public bool FlipOnGroundOnly { get; set; }
    }
}
