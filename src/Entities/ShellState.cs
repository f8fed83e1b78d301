/*
 * Tracks a shell-capable enemy's shell mode. A first stomp curls it into a shell, optionally
 * swapping its sprite, and starts the Shelled coroutine, which keeps it shelled for 6 seconds of
 * game time, shaking after 4.5, before letting it out. Bounce turns the shell into a moving
 * projectile: it saves the parent's AI, speed and gravity and installs a meandering AI. Stomping a
 * bouncing shell restores those values and restarts the shelled timer. Update must run each frame
 * to advance the coroutine, and GetTex supplies the roll, curl or ball frame while InShell is
 * true.
 */
using Franca;
using RalsaFen.Maps;
using RalsaFen.Sprites;
using System;
using System.Collections.Generic;
using Coroutines;

namespace RalsaFen.Entities
{
    public class ShellState
    {
        public Entity Parent;
        /// <summary>
        /// Set by a stomp or a bounce and cleared when Shelled finishes; Die does nothing while it
        /// is false.
        /// </summary>
        public bool InShell;
        public bool Bouncing;
        /// <summary>
        /// Defaults to true in the constructor; when false, Die(true) returns before killing the
        /// entity.
        /// </summary>
        public bool DieOnTouch;

        /// <summary>
        /// Set from Shelled's animateCurl argument; GetTex clears it once the curl animation has
        /// looped.
        /// </summary>
        private bool curling;
        private double baseGrav;
        /// <summary>
        /// AI that Bounce replaces with bounceAI and that Stomped puts back.
        /// </summary>
        private BaseAI parentAI;

        /// <summary>
        /// Saved only when a shellSprite was given, so Shelled can restore it.
        /// </summary>
        private ISprite parentSprite;
        private AIMeander bounceAI;
        private Coroutine<int> shellCo;
        /// <summary>
        /// False while bouncing and during the first 4.5 seconds in a shell; true in the last 1.5
        /// seconds, when GetTex jitters the sprite and animates the ball.
        /// </summary>
        private bool animateShell;
        /// <summary>
        /// Captured when Shelled starts; the jitter is subtracted from it and it is restored on
        /// exit and on bounce.
        /// </summary>
        private Vector2 baseRenderOffset;
        private SpeedScalar baseSpeed;
        private AssetType? shellSprite;
        private TimeSpan lastStompTime;

        public ShellState(Entity parent, AssetType? shellSprite = null)
        {
            Parent = parent;
            this.DieOnTouch = true;
            // Built once and reused for every bounce: it does not flip on touch, may flip in the
            // air, and every flip calls PlayBounceSound.
            bounceAI = new AIMeander(Parent, true, JVal.Null) { FlipOnTouch = false, OnFlip = PlayBounceSound, FlipOnGroundOnly = false };
            this.shellSprite = shellSprite;
        }

        static void PlayBounceSound(Entity ent)
        {
            // Only plays when the entity is on screen within a margin of MarginX by MarginY.
            if (Entity.IsOnScreen(ent, MarginX, MarginY))
            {
                Audio.PlaySound(AssetType.SfxBounce, 1, 1);
            }
        }

        /// <summary>
        /// PermaShell is cleared even when the call then returns early. Otherwise the coroutine is
        /// dropped and the carry link is broken on both sides before Parent.Die.
        /// </summary>
        public void Die(bool touched)
        {
            PermaShell = false;
            if (touched && !DieOnTouch)
                return;

            //fix dying issue with shell and shell-producing enemies on touch or stomp or bounce
            if (!InShell)
                return;

            shellCo = null;

            if (Parent.CarriedByEntity != null)
                Parent.CarriedByEntity.CarryingEntity = null;

            Parent.CarriedByEntity = null;
            Parent.Die();
        }

        /// <summary>
        /// Returns false with a null frame outside a shell, so the caller can fall back to its own
        /// texture. Frames advance at 12.5 per second while rolling and 10 while curling.
        /// </summary>
        public bool GetTex(AnimState animState, out ISpriteFrame result)
        {
            if (InShell)
            {
                if (Bouncing)
                {
                    animState.Frame += Time.GameElapsed.TotalSeconds * 12.5;
                    result = Parent.Sprite.GetRoll(animState, false);
                    return true;
                }
                else if (curling)
                {
                    animState.Frame += Time.GameElapsed.TotalSeconds * 10.0;

                    // On the frame the curl loops, curling is cleared and the ball frame is
                    // returned at once, so later calls skip this branch.
                    if (animState.HasAnimLooped)
                    {
                        curling = false;
                        result = Parent.Sprite.GetBall(animateShell ? animState : nonAnimatedState, false);
                        return true;
                    }
                    else
                    {
                        result = Parent.Sprite.GetCurl(animState, false);
                        return true;
                    }
                }

                // The ball advances at 5 frames per second. Resting, bounceOffset alternates 0 and
                // 1 every half frame (0.1 s) with no sideways shake; when carried, the vertical
                // offset follows a floored sine of game time in the range -3 to 3, and shakeOffset
                // alternates 0 and 1 every half frame.
                animState.Frame += Time.GameElapsed.TotalSeconds * 5.0;

                // bounce a little bbit
                int bounceOffset = Parent.CarriedByEntity == null ? (Calc.Floor(animState.Frame / 0.5) % 2) : (Calc.Floor(Math.Sin(Time.Game.TotalSeconds * 42.0) * 3.0));
                int shakeOffset = Parent.CarriedByEntity == null ? 0 : (Calc.Floor(animState.Frame * 2) % 2);
                Vector2 jitterOffset = new Vector2(shakeOffset, bounceOffset);
                // Jitter only shows while animateShell is true; at other times the base offset is
                // applied every frame.
                Parent.RenderOffset = animateShell ? baseRenderOffset - jitterOffset : baseRenderOffset;

                result = Parent.Sprite.GetBall(animateShell ? animState : nonAnimatedState, false);
                return true;
            }
            else
            {
                result = null;
                return false;
            }
        }

        /// <summary>
        /// Shared by all instances and never advanced here, so a non-animated ball always uses the
        /// same frame.
        /// </summary>
        static AnimState nonAnimatedState = new AnimState();

        public const int MarginX = 4;
        public const int MarginY = 4;
        public const double ShellGrav = 0.55;

        /// <summary>
        /// A second Bounce while already bouncing only clears PermaShell. Otherwise it cancels the
        /// shelled countdown, turns the parent to face dir by flipping when Mirror disagrees
        /// (Mirror true is left here), and any other direction keeps the current facing.
        /// </summary>
        public void Bounce(Direction dir, bool playSfx = true)
        {
            PermaShell = false;
            if (Bouncing)
                return;

            if (playSfx)
            {
                Audio.PlaySound(AssetType.SfxStomp, 1, 1.25);
            }
            lastStompTime = Time.Game;
            Bouncing = true;
            animateShell = false;

            if (shellCo != null)
            {
                // With no coroutine, Update does nothing, so the bounce lasts until a stomp or
                // death.
                shellCo.Dispose();
                shellCo = null;
            }

            InShell = true;

            Parent.RenderOffset = baseRenderOffset;

            if (dir == Direction.Left)
            {
                if (!Parent.Mirror)
                    Parent.Flip();
            }
            else if (dir == Direction.Right)
            {
                if (Parent.Mirror)
                    Parent.Flip();
            }

            // Taken before they are overwritten below; Stomped and Died read them back.
            baseSpeed = Parent.SpeedScalar;
            baseGrav = Parent.GravityScalar;
            parentAI = Parent.AI;
            Parent.SetAI(bounceAI);

            Parent.SpeedScalar = new SpeedScalar(4.0, 1);
            Parent.GravityScalar = ShellGrav;
        }

        /// <summary>
        /// Blocks another stomp for 0.125 s after the last stomp or bounce.
        /// </summary>
        public bool CanStomp => Time.Game - lastStompTime >= TimeSpan.FromSeconds(0.125);

        /// <summary>
        /// A shell at rest (InShell and not bouncing) is left alone apart from clearing PermaShell.
        /// A bouncing shell gets its speed, gravity and AI back and restarts Shelled without the
        /// curl; an entity outside a shell swaps to shellSprite if given, resets its animation and
        /// starts Shelled with the curl. Both paths stop horizontal movement.
        /// </summary>
        public void Stomped()
        {
            PermaShell = false;
            if (InShell)
            {
                if (Bouncing)
                {
                    Parent.SpeedScalar = baseSpeed;
                    Parent.GravityScalar = baseGrav;
                    Parent.SetAI(parentAI);
                    Bouncing = false;

                    InShell = true;
                    lastStompTime = Time.Game;
                    shellCo = Coroutine.Create(Shelled(false), suspendable: false);
                    Parent.Move(InputDirection.None);
                }
            }
            else
            {
                if (shellSprite != null)
                {
                    parentSprite = Parent.Sprite;
                    Parent.SetSprite(Assets.Get<ISprite>(shellSprite.Value));
                }
                Parent.ResetAnimation();
                InShell = true;
                lastStompTime = Time.Game;
                shellCo = Coroutine.Create(Shelled(true), suspendable: false);
                Parent.Move(InputDirection.None);
            }
        }

        public bool DoNotAutoDespawn { get; set; }
        /// <summary>
        /// While true, Shelled stays in its first waiting loop; Die, Bounce and Stomped all clear
        /// it.
        /// </summary>
        public bool PermaShell { get; set; }

        /// <summary>
        /// Yields 1 per Update. From its start time, the shell is still until 4.5 s (longer while
        /// PermaShell holds), shakes until 6 s, then opens. Both loops measure from the same start,
        /// so a hold that outlasts 6 s skips the shaking phase.
        /// </summary>
        private IEnumerable<int> Shelled(bool animateCurl)
        {
            curling = animateCurl;
            baseRenderOffset = Parent.RenderOffset;

            TimeSpan time = Time.Game;
            while (PermaShell || Time.Game - time < TimeSpan.FromSeconds(4.5))
                yield return 1;

            animateShell = true;

            while (Time.Game - time < TimeSpan.FromSeconds(6))
                yield return 1;

            InShell = false;
            animateShell = false;
            Parent.RenderOffset = baseRenderOffset;

            // If carried when the timer runs out, the carrier is released and faced; a Player
            // carrier that is hostile to the entity then has Touch called with it.
            if (Parent.CarriedByEntity != null)
            {
                var player = Parent.CarriedByEntity as Player;

                Parent.CarriedByEntity.CarryingEntity = null;
                Parent.Face(Parent.CarriedByEntity);

                if (player != null && Entity.IsHostileTo(Parent, player))
                    player.Touch(Parent, false, false);
            }

            Parent.CarriedByEntity = null;

            if (shellSprite != null)
            {
                Parent.SetSprite(parentSprite);
            }
        }

        public void Update()
        {
            if (shellCo != null)
                shellCo.Resume();
        }

        public void Died()
        {
            // Puts back the gravity saved by Bounce when the entity dies in mid-bounce.
            if (Bouncing)
                Parent.GravityScalar = baseGrav;
        }
    }
}
