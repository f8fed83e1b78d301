/*
 * Makes an entity hop in its facing direction at a set frame interval, optionally turning toward
 * the nearest visible player before each hop and optionally hanging at the top of the jump before
 * falling. Game time is turned into whole 60 Hz frames, with the remainder carried over, so the
 * idle count and the hang length do not depend on frame rate. While a hop is in the air, the
 * parent is told to keep moving in the chosen direction. Active gates only the hop logic; a stomp
 * hang already under way still runs while inactive.
 */
using System;
using System.Collections.Generic;
using Franca;
using RalsaFen;
using RalsaFen.Maps;

namespace RalsaFen.Entities
{
    public class AIHop : BaseAI
    {
        public double HopStrength { get; set; }
        public bool ChasePlayer { get; set; }
        public bool Stomp { get; set; }
        public int IdleFrames { get; set; }
        public float Shake { get; set; }
        public double ShakeSeconds { get; set; }

        public bool Active { get; set; }

        public AssetType? JumpSound { get; set; }
        public double JumpVolume { get; set; }
        public double JumpPitch { get; set; }

        private int curIdleFrames;

        private bool ignoreStealth;

        public AIHop(Entity parent, bool ignoreStealth, bool chasePlayer = true, double hopStrength = 1, int idleFrames  = 60) : base(parent)
        {
            ChasePlayer = chasePlayer;
            HopStrength = hopStrength;
            IdleFrames = idleFrames;
            Active = true;
            JumpVolume = JumpPitch = 1;
            this.ignoreStealth = ignoreStealth;
        }

        /// <summary>
        /// Sets the idle counter directly, changing how long the parent waits on the ground before
        /// its next hop relative to IdleFrames.
        /// </summary>
        public void SetCurIdleFrames(int value) => curIdleFrames = value;

        protected override IEnumerable<int> Routine()
        {
            TimeSpan accumulator = TimeSpan.Zero;
            TimeSpan frameTime = TimeSpan.FromSeconds(1.0 / 60.0);
            InputDirection dir = Parent.Mirror ? InputDirection.Left : InputDirection.Right;

            bool jumped = false;
            int stompFrames = 0;
            double baseGrav = Parent.GravityScalar;
            
            while (true)
            {
                accumulator += Time.GameElapsed;
                // For example, 0.04 s accumulated counts 2 frames (0.0333 s) and carries about
                // 0.0067 s forward.
                int elapsedFrames = (int)(accumulator.Ticks / frameTime.Ticks);
                accumulator = TimeSpan.FromTicks(accumulator.Ticks % frameTime.Ticks);

                // Stomp hang: the hop has peaked (SpeedY no longer negative) and the parent is
                // still airborne.
                if (Stomp && Parent.SpeedY >= 0 && jumped && !Parent.OnGround)
                {
                    Parent.Move(InputDirection.None);
                    stompFrames += elapsedFrames;
                    // For the first 15 frames after the peak the parent hovers with gravity off;
                    // after that it falls from speed 0.1 with the saved gravity.
                    if (stompFrames > 15)
                    {
                        Parent.SpeedY = 0.1;
                        Parent.GravityScalar = baseGrav;
                    }
                    else
                    {
                        Parent.SpeedY = 0;
                        Parent.GravityScalar = 0;
                    }
                }
                else
                {
                    // A nonzero stompFrames means the previous frame was a stomp hang, so this is
                    // the first frame after it, normally the landing; the shake plays only if the
                    // parent is on screen.
                    if (Shake > 0 && ShakeSeconds > 0 && Entity.IsOnScreen(Parent) && stompFrames != 0) Core.Shake.Start(Shake, Core.CamShakeFrequency, TimeSpan.FromSeconds(ShakeSeconds));
                    stompFrames = 0;
                    // Gravity is captured outside the hang so the hang can restore it afterward.
                    baseGrav = Parent.GravityScalar;
                    if (Active) {
                        if (!Parent.Jumping)
                        {
                            jumped = false;
                            curIdleFrames += elapsedFrames; 
                            if (curIdleFrames >= IdleFrames)
                            {
                                if (ChasePlayer)
                                {
                                    var player = Parent.Map.GetNearestPlayer(Parent.X, Parent.Y) as Player;
                                    if (player != null)
                                    {
                                        // Only FullStealth hides the player here, so a partly
                                        // stealthed player is still tracked.
                                        if (!player.FullStealth || ignoreStealth)
                                        {
                                            // Flips only when the player is on the opposite side;
                                            // an equal X keeps the direction.
                                            if (player.X < Parent.X && dir == InputDirection.Right)
                                            {
                                                Parent.Flip();
                                                dir = InputDirection.Left;
                                            }
                                            else if (player.X > Parent.X && dir == InputDirection.Left)
                                            {
                                                Parent.Flip();
                                                dir = InputDirection.Right;
                                            }
                                        }
                                    }
                                }

                                jumped = true;
                                // Upward speed scales with HopStrength; the default of 1 gives
                                // -0.05.
                                Parent.SpeedY = -0.05 * HopStrength;
                                Parent.Jumping = true;
                                Parent.Move(dir);
                                curIdleFrames = 0;
                                if (JumpSound != null) Audio.PlaySound(JumpSound.Value, JumpVolume, JumpPitch, false);
                            }
                        }
                        else
                        {
                            Parent.Move(dir);
                        }
                    }
                }
                
                yield return 1;
            }
        }
    }
}
