namespace RalsaFen.Entities
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Franca;
    using Franca.Collections;
    using Franca.Easing;

    public class AIEntityImitator : BaseAI
    {
        public readonly struct EntityState
        {
            public readonly Vector3 Pos3D;
            public readonly double SpeedX;
            public readonly double SpeedZ;
            public readonly double? SpeedY;
            public readonly bool Mirror;
            public readonly SpeedScalar SpeedScalar;
            public readonly double GravityScalar;
            public readonly bool OnGround;
            public readonly bool Slippery;
            public readonly bool Jumping;
            public readonly bool Anchored;

            public EntityState(Entity target)
            {
                this.Pos3D = target.Pos3D;
                this.SpeedX = target.SpeedX;

                // Upward or zero speed under gravity is not stored, so the copy's own gravity
                // handles the rise and fall.
                this.SpeedY = target.SpeedY >= 0 && target.GravityScalar != 0 ? (double?)null : target.SpeedY;

                this.SpeedZ = target.SpeedZ;
                this.Mirror = target.Mirror;
                this.SpeedScalar = target.SpeedScalar;
                this.GravityScalar = target.GravityScalar;
                this.OnGround = target.OnGround;
                this.Slippery = target.SlipPhysics;
                this.Jumping = target.Jumping;
                this.Anchored = target.Anchor != null;
            }

            /// <summary>
            /// Applies the state to entity.
            /// </summary>
            /// <param name="entity">The entity to apply to.</param>
            public void Apply(Entity entity)
            {
                entity.SpeedX = SpeedX;

                // Retain gravity scalar's speed set
                if (this.SpeedY != null)
                    entity.SpeedY = this.SpeedY.Value;

                entity.SpeedZ = SpeedZ;
                entity.SpeedScalar = this.SpeedScalar;
                entity.GravityScalar = GravityScalar;
                // Jumping follows the applied vertical speed: negative means moving up.
                entity.Jumping = entity.SpeedY < 0;
            }
        }

        /// <summary>
        /// The buffer of tracked states
        /// </summary>
        private Buffer<EntityState> parentStates;

        private static readonly EasingFormula easeIn = SineEase.In;
        private static readonly EasingFormula easeOut = new BackEase(0.3, EaseMode.In);

        private Entity target;

        private bool rubberBanding;

        private TimeSpan rubberBandElapsed;
        private Vector3 rubberBandFrom;
        private double rubberBandDuration;
        private double posLerp;
        private EasingFormula rubberBandEase;

        private bool jumping;
        private Vector3 lastPos;
        private TimeSpan stoppedTime;

        /// <summary>
        /// Whether to seperate from the target, if the entity is stacked ontop or below it.
        /// </summary>
        public bool Separate { get; set; }

        /// <summary>
        /// An offset from the target's <see cref="Entity.Pos3D"/> to rubber band to, flipped with <see cref="Entity.Mirror"/>.
        /// </summary>
        public Vector3? FixedOffset { get; set; }

        public const int MaxStates = 120;

        public AIEntityImitator(Entity parent, int states = MaxStates)
            : base(parent)
        {
            // AIEntityImitator needs to know the past states of the entity
            parentStates = new Buffer<EntityState>(MaxStates);
        }

        protected override IEnumerable<int> Routine()
        {
            // This AI requires an IEntityImitator interface.
            var imitator = (IEntityImitator)this.Parent;

            while (true)
            {
                this.target = imitator.ImitationTarget;

                if (target != null)
                    break;

                yield return 1;
            }

            // Save this target's state
            this.parentStates.Add(new EntityState(target));

            while (true)
            {
                yield return 1;
            }
        }

        /// <summary>
        /// Applies the imitating animation, if rubber banding.
        /// </summary>
        public void ApplyAnimState()
        {
            if (!this.rubberBanding)
                return;

            this.Parent.Jumping = this.jumping;
        }

        public void ClearFixedOffset()
        {
            this.FixedOffset = null;
        }

        public override void PhysicsTick(TimeSpan elapsed)
        {
            if (this.target == null)
                // No imiatation
                return;

            this.lastPos = this.Parent.Pos3D;

            var dist = (this.Parent.Pos3D - this.target.Pos3D).Length();
            var dist2d = (new Vector2(this.Parent.X, this.Parent.Z) - new Vector2(this.target.X, this.target.Z)).Length();
            var distY = Math.Abs(this.Parent.Y - this.target.Y);

            var playerMadeJump = false;

            if (this.Parent.OnGround)
            {
                // Newest entry, as PostPhysicsTick appends each frame.
                var newestState = this.parentStates[this.parentStates.Count - 1];

                if (newestState.OnGround)
                {
                    var expectedY = newestState.Pos3D.Y;
                    // A height gap of more than 3 tiles while both are grounded counts as the
                    // target having reached another ledge.
                    playerMadeJump = Math.Abs(this.Parent.Y - expectedY) > 3;
                }
            }

            // The rubber banding point kicks in
            var rubberBand = dist2d > 12 || distY > 7.5 || playerMadeJump;

            // If we've been given a fixed offset, kick in no matter what the distance is
            var wantedPos = this.FixedOffset != null ?
                (this.target.Pos3D + (this.target.Mirror ? -this.FixedOffset.Value : this.FixedOffset.Value)) : (Vector3?)null;
            if (wantedPos != null)
                rubberBand = true;

            if (rubberBand && !rubberBanding)
            {
                this.rubberBanding = true;
                this.rubberBandElapsed = TimeSpan.Zero;

                this.rubberBandFrom = this.Parent.Pos3D;
                // Duration is 0.075 s per tile of distance, for example 12 tiles takes 0.9 s.
                this.rubberBandDuration = (this.Parent.Pos3D - this.target.Pos3D).Length() * 0.075;
                this.rubberBandEase = this.target.Pos3D.Y < this.rubberBandFrom.Y ? easeOut : easeIn;

                // Zero distance would give a zero-length lerp, so no rubber band starts.
                if (this.rubberBandDuration == 0 || double.IsNaN(this.rubberBandDuration))
                    this.rubberBanding = false;
            }

            if (this.rubberBanding)
            {
                // Ignore collisions, and just move over.
                this.Parent.CanCollide = false;
                this.Parent.Ground(false);

                var wanted = wantedPos ?? this.target.Pos3D;

                // If the player is above them, set jumping to true.
                if (wanted.Y < this.rubberBandFrom.Y)
                    this.jumping = true;
                else
                    this.jumping = false;

                this.rubberBandElapsed += elapsed;
                var alpha = this.rubberBandElapsed.Alpha(TimeSpan.FromSeconds(this.rubberBandDuration), true);

                this.Parent.Pos3D = Vector3.Lerp(this.rubberBandFrom, wanted, alpha);

                // Only lerp the Y to it's target
                this.Parent.Y = Calc.Lerp(this.rubberBandFrom.Y, this.target.Y, this.rubberBandEase.Ease(alpha));

                if (alpha >= 1)
                {
                    // Not a forced offset?
                    if (wantedPos == null)
                    {
                        this.rubberBanding = false;

                        this.Parent.CanCollide = true;
                        this.Parent.Alpha = 1;
                    }
                    else
                    {
                        // Held at a forced offset, so fade the entity out.
                        var alpha2 = (this.rubberBandElapsed - TimeSpan.FromSeconds(this.rubberBandDuration)).Alpha(0.2, true);
                        this.Parent.Alpha = 1 - alpha2;
                    }
                }

                // Clear out any speed caused by the underlying physics.
                this.Parent.SpeedX = this.Parent.SpeedY = this.Parent.SpeedZ = 0;

                // Clear states up to latest
                var latest = this.parentStates[0];

                this.parentStates.Clear();
                this.parentStates.Add(latest);

                this.stoppedTime = TimeSpan.Zero;
            }
            else if (!this.Parent.OnGround || dist > 2)
            {
                var wasJumping = this.Parent.Jumping;

                // Attempt to mimic target
                var lastState = this.parentStates[this.parentStates.Count - 1];
                lastState.Apply(this.Parent);

                if (this.Parent.Jumping)
                {
                    if (!wasJumping)
                        this.posLerp = 0;

                    // Lerp XZ towards the target while we're jumping.
                    this.posLerp = Calc.Clamp(this.posLerp + 0.00125, 0, 1);

                    if (this.posLerp < 1)
                    {
                        this.Parent.X = Calc.Lerp(this.Parent.X, lastState.Pos3D.X, this.posLerp);
                        this.Parent.Z = Calc.Lerp(this.Parent.Z, lastState.Pos3D.Z, this.posLerp);
                    }
                }

                this.stoppedTime = TimeSpan.Zero;
            }
            // If  Walking below or atop the entity mock the target
            else if (this.Separate && this.Parent.OnGround && this.target.OnGround && Math.Abs(this.Parent.X - this.target.X) < 1.35)
            {
                if (this.Parent.SpeedX == 0 && this.Parent.SpeedZ == 0)
                {
                    this.stoppedTime += Time.GameElapsed;
                }

                var canJump = !this.Parent.Map.Parent.Topdown || Math.Abs(this.Parent.Z - this.target.Z) < 0.5;

                // Steps aside only after standing still stacked with the target for one second.
                if (this.stoppedTime < TimeSpan.FromSeconds(1))
                    canJump = false;

                if (canJump)
                {
                    // If going to jump, just jump away and wait for the player to make a move
                    var MaxAccel = Physics.GetMaxAccel(this.Parent, 0.5);
                    this.Parent.SpeedX = this.target.Mirror ? MaxAccel : -MaxAccel;

                    // Cancels the sidestep if there is no floor on that side.
                    if (!AIMeander.HasFloor(this.Parent, !this.target.Mirror))
                        this.Parent.SpeedX = 0;
                }
            }
            else
            {
                this.stoppedTime = TimeSpan.Zero;
            }

            // Faces the way it actually moved this tick; if it did not move, the facing is kept.
            if (this.lastPos.X > this.Parent.X)
                this.Parent.Mirror = true;
            else if (this.lastPos.X < this.Parent.X)
                this.Parent.Mirror = false;
        }

        public override void PostPhysicsTick(TimeSpan elapsed)
        {
            if (this.target == null)
                // No imiatation
                return;

            // Save this target's state
            this.parentStates.Add(new EntityState(target));
        }

        public void Reset()
        {
            this.parentStates.Clear();
            this.parentStates.Add(new EntityState(target));
        }
    }
}
