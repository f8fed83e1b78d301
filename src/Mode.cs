/*
 * Abstract base for a game mode. Subclasses supply per-frame Update and Render, handlers for each
 * kind of input, a clear colour and default transitions. The base provides empty lifecycle hooks
 * and shared particle bookkeeping over the Particles list, and each particle method returns at
 * once when that list is null. SpawnParticle replaces entries by ID, and ClearParticles marks
 * every live particle dead and then runs CleanupParticles, which returns dead particles to
 * ParticlePool.
 */
using System;
using System.Collections.Generic;
using Franca;
using Franca.Audio;
using RalsaFen.Particles;

namespace RalsaFen
{
    public abstract class Mode : IModeInput
    {
        public Transitions.Transition Transition { get; set; }

        public Container Parent;

        public Mode(Container parent)
        {
            Parent = parent;
        }

        public abstract void Update();
        public abstract void Render(SpriteBatch batch);

        /// <summary>
        /// Any existing entries with the same ID are removed first, so spawning again replaces an
        /// entry rather than duplicating it. The loop runs backwards so that RemoveAt doesn't skip
        /// entries.
        /// </summary>
        public virtual void SpawnParticle(ParticleRef p)
        {
            if (Particles == null)
            {
                return;
            }
            for (int i = Particles.Count - 1; i >= 0; i--)
            {
                if (Particles[i].ID == p.ID)
                {
                    Particles.RemoveAt(i);
                }
            }
            Particles.Add(p);
        }

        public void ClearParticles()
        {
            if (Particles == null)
            {
                return;
            }
            foreach (var p in Particles)
            {
                // Only live references are marked; null ones are dropped by the cleanup that
                // follows.
                var p2 = p.Value;
                if (p2 != null)
                {
                    p2.Dead = true;
                }
            }
            CleanupParticles();
        }

        public virtual void CleanupParticles()
        {
            if (Particles == null)
            {
                return;
            }
            // Entries whose Value is null are removed without going through the pool, while dead
            // ones are freed to ParticlePool before removal. Walking from the end keeps the
            // indexes valid while removing.
            for (int i = Particles.Count - 1; i >= 0; i--)
            {
                var p = Particles[i].Value;
                if (p == null)
                {
                    Particles.RemoveAt(i);
                }
                else if (p.Dead)
                {
                    ParticlePool.Free(Particles[i]);
                    Particles.RemoveAt(i);
                }
            }
        }

        public virtual void NewFrame()
        { }
        public virtual void RenderHD(SpriteBatch batch, Rectangle viewport, double alpha)
        { }
        public abstract bool Move(InputDirection dir, bool held, GameInput e);
        public abstract bool MainButton(bool held, GameInput e);
        public abstract bool AltButton(bool held, GameInput e);
        public virtual bool SpecialButton(bool held, GameInput e)
        {
            return false;
        }
        public abstract bool BackButton(GameInput e, bool held);
        public abstract bool StartButton(GameInput e);
        public abstract bool Navigate(InputDirection dir, GameInput e);
        public abstract bool Accept(GameInput e);
        public abstract bool Cancel(GameInput e);
        public abstract bool MenuSpecial(GameInput e);
        public abstract bool OpenUrl(InputDevice device, GameInput e);
        public virtual bool KeyPress(KeyPress key)
        {
            return false;
        }

        public virtual bool CanUpdateWhileTransitioning { get { return false; } }

        public virtual void Start()
        { }
        public virtual void Stop()
        {  }
        public virtual void Pause()
        { }
        public virtual void Continue()
        { }
        public virtual void OnPlayMusic()
        {
        }

        /// <summary>
        /// Returns the elapsed time unchanged; an override can return a different span for this
        /// mode.
        /// </summary>
        public virtual TimeSpan GetElapsedGameTime(TimeSpan elapsed)
        {
            return elapsed;
        }

        public abstract Transitions.Transition DefaultTransitionIn { get; }
        public abstract Transitions.Transition DefaultTransitionOut { get; }

        /// <summary>
        /// A mode transitions whenever a Transition has been assigned.
        /// </summary>
        public virtual bool DoTransition { get { return Transition != null; } }

        public virtual double Alpha { get; set; }
        public virtual Music Music { get { return null; } }
        public abstract Color? ClearColor { get; }
        public virtual List<ParticleRef> Particles { get; set; }
        public virtual bool CanSkipCutscenesWithBackButton { get { return false; } }
    }
}
