// Stand-in for the Coroutines library's Coroutine and Coroutine<T> (written from their callers).
using System;
using System.Collections.Generic;

namespace Coroutines
{
    /// <summary>
    /// A routine that runs one step, up to its next yield, per Resume.
    /// </summary>
    public abstract class Coroutine
    {
        public CoStatus Status { get; protected set; }

        /// <summary>
        /// Wraps an iterator method. The routine does not run until the first Resume.
        /// Every routine the game passes steps the same way, one yield per Resume, so
        /// <paramref name="suspendable"/> is taken as the callers write it and changes nothing.
        /// </summary>
        public static Coroutine<T> Create<T>(IEnumerable<T> routine, bool suspendable = true)
        {
            return new Coroutine<T>(routine);
        }

        internal abstract void Step();
    }

    public class Coroutine<T> : Coroutine, IDisposable
    {
        private readonly IEnumerable<T> routine;
        private IEnumerator<T> steps;

        internal Coroutine(IEnumerable<T> routine)
        {
            this.routine = routine;
            this.steps = routine.GetEnumerator();
            this.Status = CoStatus.Suspended;
        }

        /// <summary>
        /// The value yielded by the last step; default once the routine has ended.
        /// </summary>
        public T ReturnValue { get; private set; }

        /// <summary>
        /// Runs the routine to its next yield and returns this coroutine. A finished coroutine
        /// stays finished. The argument is not passed into the routine.
        /// </summary>
        public Coroutine<T> Resume(object arg = null)
        {
            if (this.Status == CoStatus.Suspended)
            {
                this.Status = CoStatus.Running;
                if (this.steps.MoveNext())
                {
                    this.ReturnValue = this.steps.Current;
                    this.Status = CoStatus.Suspended;
                }
                else
                {
                    this.ReturnValue = default(T);
                    this.Status = CoStatus.Dead;
                }
            }
            return this;
        }

        /// <summary>
        /// Starts the routine over from its beginning.
        /// </summary>
        public void Reset()
        {
            this.steps.Dispose();
            this.steps = this.routine.GetEnumerator();
            this.ReturnValue = default(T);
            this.Status = CoStatus.Suspended;
        }

        /// <summary>
        /// Ends the routine where it stands, running its pending finally blocks.
        /// </summary>
        public void Dispose()
        {
            this.steps.Dispose();
            this.Status = CoStatus.Dead;
        }

        internal override void Step()
        {
            this.Resume();
        }
    }
}
