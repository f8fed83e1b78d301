using System;
using Franca.Audio;

namespace RalsaFen.Transitions
{
    /// <summary>
    /// A change of screen run by the container (fade out, pause, fade in) or by a game mode. It
    /// is started once; Update advances it and reports whether it is still running.
    /// </summary>
    public abstract class Transition
    {
        /// <summary>
        /// The pause after this transition ends; a negative value means the container's default.
        /// </summary>
        public TimeSpan TransitionPauseTime { get; set; } = TimeSpan.FromSeconds(-1);

        /// <summary>
        /// The transition the next mode enters with, in place of its default.
        /// </summary>
        public Transition NextTransition { get; set; }

        /// <summary>
        /// Whether the music stops once this transition has played out.
        /// </summary>
        public bool StopMusic { get; set; } = true;

        /// <summary>
        /// Played once this transition has played out, when set.
        /// </summary>
        public Sound Sound { get; set; }

        public bool Started { get; private set; }

        public bool Finished { get; private set; }

        public bool Transitioning => Started && !Finished;

        /// <summary>
        /// Starting again does nothing, so callers may start it every frame while they wait.
        /// </summary>
        public void Start()
        {
            if (Started)
                return;
            Started = true;
            OnStart();
        }

        /// <summary>
        /// Returns true while the transition is still running.
        /// </summary>
        public bool Update()
        {
            if (Transitioning && Step())
                Finished = true;
            return Transitioning;
        }

        protected virtual void OnStart()
        { }

        /// <summary>
        /// Advances one frame; returns true once the transition is done.
        /// </summary>
        protected abstract bool Step();
    }
}
