// Stand-in for the Coroutines library's CoroutinePool (written from its callers).
using System.Collections.Generic;

namespace Coroutines
{
    /// <summary>
    /// Coroutines that are resumed together once per frame; finished ones leave the pool.
    /// </summary>
    public class CoroutinePool
    {
        private readonly List<Coroutine> coroutines = new List<Coroutine>();

        public void Add(Coroutine coroutine)
        {
            this.coroutines.Add(coroutine);
        }

        public void Remove(Coroutine coroutine)
        {
            this.coroutines.Remove(coroutine);
        }

        /// <summary>
        /// Steps each coroutine once. A routine may add or remove coroutines while it runs: one
        /// removed is not stepped, one added waits for the next call.
        /// </summary>
        public void ResumeAll()
        {
            foreach (Coroutine coroutine in this.coroutines.ToArray())
            {
                if (this.coroutines.Contains(coroutine))
                {
                    coroutine.Step();
                }
            }
            this.coroutines.RemoveAll(c => c.Status == CoStatus.Dead);
        }
    }
}
