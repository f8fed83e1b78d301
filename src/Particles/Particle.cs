/*
 * Holds the state of one pooled particle and advances it while drawing it. Render first resolves
 * the current animation frame. It kills the particle when it has no sprite, when a non-looping
 * animation has finished, or when it is fully off screen. Otherwise it draws the particle,
 * advances the animation, and runs fixed-rate logic steps from accumulated game time, calling
 * Updater or adding Velocity to Position. Reset returns every field to its default so the pool can
 * reuse instances.
 */
using System;
using Franca;
using RalsaFen.Sprites;

namespace RalsaFen.Particles
{
    public class Particle
    {
        public delegate void UpdateDelegate(Particle particle);

        public ISprite Sprite;
        public double Frame;
        public bool Dead;
        public Vector2 Position;
        public Vector2 Velocity;
        public double AnimSpeed;
        public bool Centered;
        public Palette Palette;
        public bool Loop;
        public int LatestID;
        public UpdateDelegate Updater;
        public BinaryData Data;
        public TimeSpan Elapsed;
        public bool Mirror;
        public bool Flip;
        public ParticleFlags Flags;
        public AnimType Animation;
        public bool HasLooped;

        public const double DefaultAnimSpeed = 30f;
        static AnimState sharedState = new AnimState();

        /// <summary>
        /// 10,000,000 / 120 = 83,333 ticks, about 8.33 ms, so logic runs at roughly 120 steps per
        /// second regardless of frame rate.
        /// </summary>
        static readonly TimeSpan tickRate = TimeSpan.FromTicks(1000 * 1000 * 10 / 120);
        
        /// <summary>
        /// ParticleRef returns this for stale handles; it is already Dead, so code reading a stale
        /// handle sees a dead particle.
        /// </summary>
        static readonly Particle invalidRef = new Particle()
        {
            Dead = true
        };
        public static Particle InvalidRef => invalidRef;

        static Particle()
        {
            if (tickRate == TimeSpan.Zero) throw new Exception($"{nameof(Particle)}.TickRate cannot be zero");
        }

        public Particle()
        {
            Data = new BinaryData(32);
        }

        public void Reset()
        {
            Sprite = null;
            Frame = 0;
            Dead = false;
            Position = Vector2.Zero;
            Velocity = Vector2.Zero;
            AnimSpeed = DefaultAnimSpeed;
            Centered = false;
            Palette = Palette.DefaultPalette;
            Loop = false;
            LatestID = 0;
            Updater = null;
            // Clears the 32-byte Data buffer and rewinds it so a reused particle doesn't inherit
            // per-particle data from its previous use.
            for (int i = 0; i < Data.Length; i++)
            {
                Data[i] = 0;
            }
            Data.Seek(0, SeekOrigin.Start);
            Elapsed = TimeSpan.Zero;
            Mirror = false;
            Flip = false;
            Flags = ParticleFlags.None;
            Animation = AnimType.Standing;
            HasLooped = false;
        }

        public void Render(SpriteBatch batch, Vector2 screen)
        {
            if (Sprite == null)
            {
                Dead = true;
                return;
            }
            // sharedState is a single scratch object reused by every particle, so its fields are
            // reset before each lookup.
            sharedState.Frame = Frame;
            sharedState.HasAnimLooped = false;
            var frame = Sprite.GetAnimByType(Animation, sharedState, false);
            HasLooped = sharedState.HasAnimLooped;

            if (!Loop && HasLooped)
            {
                Dead = true;
                return;
            }

            RectangleF bounds;
            // Centered particles are centred on the screen point; the others are anchored by their
            // bottom-centre.
            if (Centered)
                bounds = new RectangleF(Calc.Floor(screen.X - frame.Width / 2),
                    Calc.Floor(screen.Y - frame.Height / 2),
                    frame.Width,
                    frame.Height);
            else
                bounds = new RectangleF(Calc.Floor(screen.X - frame.Width / 2),
                    Calc.Floor(screen.Y - frame.Height),
                    frame.Width,
                    frame.Height);

            if (bounds.Left >= Core.ScreenWidth || bounds.Top >= Core.ScreenHeight || bounds.Right < 0 || bounds.Bottom < 0)
            {
                Dead = true;
                return;
            }

            SpriteEffects flipFlags = SpriteEffects.None;
            if (Mirror)
                flipFlags |= SpriteEffects.FlipHorizontally;
            if (Flip)
                flipFlags |= SpriteEffects.FlipVertically;

            batch.Draw(frame, (Vector2)bounds.Location, Palette.ToColor(), flipFlags, 0);

            // The animation advances after the draw; at the default speed of 30 and a 60 fps
            // frame, Frame grows by 0.5 per render.
            Frame += Time.GameElapsed.TotalSeconds * AnimSpeed;

            Elapsed += Time.GameElapsed;
            // The cap is 30 ticks, about 0.25 s, so a long stall runs at most about 30 logic steps
            // in one render.
            if (Elapsed > tickRate.Multiply(DefaultAnimSpeed))
                // don't let the particle run off and build up an immense backlog, such that we'd run all its logic thousands of times one frame
                Elapsed = tickRate.Multiply(DefaultAnimSpeed);


            const double TickBuffer = 0.95; // if this proportion of a logic update's time is left over, don't skip the particle's turn
            if (Updater != null || Velocity != Vector2.Zero)
            {
                // A leftover above 0.95 of a tick still runs a step and leaves Elapsed slightly
                // negative, which the next frame repays: with 0.96 ticks banked, one step runs and
                // Elapsed becomes -0.04 ticks.
                while (Elapsed >= tickRate || Elapsed.Divide(tickRate) > TickBuffer)
                {
                    if (Updater != null)
                        Updater(this);
                    else
                        Position += Velocity;

                    Elapsed -= tickRate;
                }
            }
            else
            {
                // Particles with no logic drop whole ticks but keep the fractional remainder,
                // matching the timing the loop above would leave.
                Elapsed -= tickRate.Multiply(Calc.Floor(Elapsed.Divide(tickRate)));
            }
        }
    }
}
