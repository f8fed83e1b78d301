/*
 * Drives a floating enemy through three modes kept in the patrolling and chasing flags: patrolling
 * through an AIPatrol (or an AIFollowPath when built with followPath), chasing the nearest player,
 * and idling after a chase until PatrolWaitTime has passed. Each frame, three replaceable
 * delegates for aggro, deaggro and passive decide the switches. They receive the player distance
 * and a nearness flag whose range shrinks with the player's stealth. GhostState is derived from
 * the flags after the movement step and passed to an IGhostly parent only when it changes. A
 * path-following ghost first flies back to where it left its path before resuming it.
 */
using System;
using System.Collections.Generic;
using Franca;
using RalsaFen.Maps;

namespace RalsaFen.Entities
{
    public class AIGhost : BaseAI, IPacifiableAI
    {
        /// <summary>
        /// Base radius in tiles for playerNear; a stealthed Player scales it down.
        /// </summary>
        public const double AggroDistance = 4;
        public enum GhostState
        {
            Default,
            Aggro,
            Passive
        }
        public GhostState State { get; set; }

        public TimeSpan PatrolWaitTime { get; set; }
        public Vector2 ReturnPoint => returnPoint;

        public bool StayInWater
        {
            get => stayInWater;
            set
            {
                stayInWater = value;
                if (Patrol != null) Patrol.StayInWater = value;
            }
        }

        /// <summary>
        /// Shared signature for the three condition delegates; playerNear already reflects the
        /// stealth-reduced range.
        /// </summary>
        public delegate bool AggroDelegate(Entity self, Entity player, bool playerNear, double playerDist, double stealthEffectiveness);
        public AIFollowPath FollowPath;
        public AIPatrol Patrol;
        public AggroDelegate AggroCondition;
        public AggroDelegate DeaggroCondition;
        public AggroDelegate PassiveCondition;

        private bool patrolling;
        private bool chasing;
        private bool stayInWater;

        private double stealthEffectiveness;

        private Vector2 returnPoint;
        private bool returning;
        
        public AIGhost(Entity parent, double stealthEffectiveness, bool followPath = false) : base(parent)
        {
            if (followPath) FollowPath = new AIFollowPath(parent);
            else Patrol = new AIPatrol(Parent);
            AggroCondition = DefaultAggro;
            DeaggroCondition = DefaultDeaggro;
            PassiveCondition = DefaultPassive;
            PatrolWaitTime = TimeSpan.FromSeconds(2);
            this.stealthEffectiveness = stealthEffectiveness;
        }

        /// <summary>
        /// Aggro only when neither the ghost nor the player is lit and the player is within range.
        /// </summary>
        public static bool DefaultAggro(Entity self, Entity player, bool playerNear, double playerDist, double stealthEffectiveness)
        {
            if (player == null) return false;
            return !self.IsLit && !player.IsLit && playerNear;
        }

        /// <summary>
        /// A null player always counts as deaggro; a Player fully stealthed for more than 2.5
        /// seconds ends the chase only when stealthEffectiveness is positive.
        /// </summary>
        public static bool DefaultDeaggro(Entity self, Entity player, bool playerNear, double playerDist, double stealthEffectiveness)
        {
            if (player == null) return true;
            if (player is Player)
            {
                if (((Player)player).FullStealthTime.TotalSeconds > 2.5 && stealthEffectiveness > 0) return true;
            }
            return player.IsLit || self.IsLit || player.Dead || player.Dying;
        }

        public static bool DefaultPassive(Entity self, Entity player, bool playerNear, double playerDist, double stealthEffectiveness) => self.IsLit;

        protected override IEnumerable<int> Routine()
        {
            patrolling = true;
            chasing = false;
            var chaseEndTime = Time.Game;
            Vector2 lastPos = Parent.Position;
            // Advances the patrol or path sub-AI once before the first frame of the loop.
            if (Patrol != null) Patrol.Tick();
            else if (FollowPath != null) FollowPath.Tick();

            while (true)
            {
                MapInstance map = Parent.Map;
                if (map == null)
                {
                    yield return 1;
                    continue;
                }
                
                Entity player = map.GetNearestPlayer(Parent.X, Parent.Y);
                if (player == null)
                {
                    yield return 1;
                    continue;
                }

                // If the ghost has left the liquid, the vertical move is undone first, and the
                // horizontal move is undone only if it is still dry, so movement along the surface
                // is kept where possible.
                if (StayInWater)
                {
                    var offset = AIPatrol.GetWaterOffset(Parent);
                    if (Physics.GetLiquidEnv(Parent, offset) == LiquidType.None)
                    {
                        Parent.Y = lastPos.Y;

                        if (Physics.GetLiquidEnv(Parent, offset) == LiquidType.None)
                        {
                            Parent.X = lastPos.X;
                        }
                    }
                }

                lastPos = Parent.Position;
                var lastState = State;
                State = GhostState.Default;
                var height = player.Sprite == null ? 1 : player.Sprite.SizeY;
                // Distance is measured to the middle of the player's sprite: position minus half
                // its height (1 without a sprite), e.g. height 2 at (5,10) targets (5,9).
                var playerDist = (new Vector2(player.Position.X, player.Position.Y - height * 0.5) - Parent.Position).Length();

                var maxPlayerDist = AggroDistance;
                if (player is Player && ((Player) player).Stealthed)
                {
                    // For example, if GetStealthEffectiveness returns 0.75, the 4-tile range
                    // shrinks to 1 tile.
                    maxPlayerDist *= 1 - ((Player)player).GetStealthEffectiveness(stealthEffectiveness);
                }

                var playerNear = playerDist < maxPlayerDist;

                var statefulEntity = Parent as IGhostly;
                // For path followers, returning overrides all patrol logic, and aggro is not
                // checked until the ghost is back.
                if (patrolling && returning && FollowPath != null)
                {
                    var returnVec = (returnPoint - Parent.Position);
                    var length = returnVec.Length();
                    // The return ends within 0.01 tiles; vectors longer than 1 are normalised to
                    // cap speed, while shorter ones slow the ghost as it closes in.
                    if (length < 0.01) returning = false;
                    else if (length > 1) returnVec = returnVec.Normalize();
                    // Per-axis speed is direction times 0.115625/8, about 0.0145, the same factor
                    // the chase uses.
                    Parent.SpeedX = returnVec.X * 0.115625 / 2.0 / 4.0;
                    Parent.SpeedY = returnVec.Y * 0.115625 / 2.0 / 4.0;
                    if (Parent.SpeedX < 0) Parent.Face(Direction.Left);
                    else if (Parent.SpeedX > 0) Parent.Face(Direction.Right);
                }
                else if (patrolling)
                {
                    Parent.SpeedX = Parent.SpeedY = 0;
                    chaseEndTime = Time.Game;
                    if (AggroCondition(Parent, player, playerNear, playerDist, stealthEffectiveness) && !DeaggroCondition(Parent, player, playerNear, playerDist, stealthEffectiveness))
                    {
                        patrolling = false;
                        chasing = true;
                    }
                    else
                    {
                        if (Patrol != null)
                        {
                            Patrol.Tick();
                        }
                        else if (FollowPath != null)
                        {
                            FollowPath.Tick();
                            // Records the latest on-path position so that a later chase can fly
                            // back here.
                            returnPoint = Parent.Position;
                        }
                    }
                }
                else if (chasing)
                {
                    // While chasing, only deaggro is checked; the aggro condition no longer
                    // matters.
                    if (DeaggroCondition(Parent, player, playerNear, playerDist, stealthEffectiveness))
                    {
                        chasing = false;
                        chaseEndTime = Time.Game;
                    }
                    else
                    {
                        var playerVec = player.Position - Parent.Position;
                        // Only vectors longer than 1 are normalised, so within a tile of the
                        // player the ghost slows in proportion to the distance.
                        if (playerVec.LengthSquared() > 1) playerVec = playerVec.Normalize();
                        Parent.SpeedX = playerVec.X * 0.115625 / 2.0 / 4.0;
                        Parent.SpeedY = playerVec.Y * 0.115625 / 2.0 / 4.0;
                        Parent.Face(player);
                    }
                }
                else
                {
                    // Idle after a chase: the ghost stands still and can re-aggro; otherwise it
                    // waits PatrolWaitTime from chaseEndTime before patrolling again.
                    Parent.SpeedX = Parent.SpeedY = 0;
                    if (AggroCondition(Parent, player, playerNear, playerDist, stealthEffectiveness) && !DeaggroCondition(Parent, player, playerNear, playerDist, stealthEffectiveness))
                    {
                        chasing = true;
                    }
                    else
                    {
                        if (Time.Game - chaseEndTime >= PatrolWaitTime)
                        {
                            patrolling = true;
                            if (Patrol != null)
                            {
                                // Restarts the patrol around the spot where the chase ended,
                                // keeping the current facing.
                                Patrol.PatrolTime = TimeSpan.Zero;
                                Patrol.Origin = Parent.Position;
                                Patrol.StartedMirrored = Parent.Mirror;
                            }

                            if (FollowPath != null)
                            {
                                // Path followers fly back to returnPoint before the path is ticked
                                // again.
                                returning = true;
                            }
                        }
                    }
                }

                // Passive outranks Aggro, so a ghost that meets the passive condition reports
                // Passive even while chasing.
                if (PassiveCondition(Parent, player, playerNear, playerDist, stealthEffectiveness))
                {
                    State = GhostState.Passive;
                }
                else if (chasing)
                {
                    State = GhostState.Aggro;
                }
                
                else
                {
                    State = GhostState.Default;
                }

                if (statefulEntity != null && State != lastState) statefulEntity.ChangeState(State);
                yield return 1;
            }
        }

        /// <summary>
        /// Also passive whenever the given player is lit, whatever State holds.
        /// </summary>
        public bool IsPassive(Entity player) => State == GhostState.Passive || player != null && player.IsLit;

        public override void OnCollideH(RectangleF source)
        {
            if (Patrol != null) Patrol.OnCollideH(source);
        }

        public override void OnCollideV(RectangleF source)
        {
            if (Patrol != null) Patrol.OnCollideV(source);
        }

        public override void PhysicsTick(TimeSpan elapsed)
        {
            // Path physics runs only while on the path; while returning or chasing, the speeds set
            // in Routine move the ghost.
            if (FollowPath != null && patrolling && !returning) FollowPath.PhysicsTick(elapsed);
        }
    }
}
