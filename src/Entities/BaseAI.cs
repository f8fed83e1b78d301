/*
 * Base for entity AI that runs a subclass's Routine iterator as a coroutine, advanced one step per
 * Tick; each yielded int becomes Tick's return value, and Tick returns 0 once the routine has
 * ended. Init builds the coroutine on its first call; a later call either raises the reset flag,
 * for subclasses that declare they can restart without allocating, or resets the coroutine and
 * logs one warning per AI type. The other virtual members are hooks for physics, collision,
 * activation and sprite choice, and the base versions do nothing.
 */
using Franca;
using System.Collections.Generic;
using System;
using Coroutines;
using RalsaFen.Sprites;

namespace RalsaFen.Entities
{
    public abstract class BaseAI
    {
        /// <summary>
        /// Key that AITime passes to Time.GetCustom, so every AI reads the same custom time entry.
        /// </summary>
        public const string AITimeType = "AITime";
        public Entity Parent { get; private set; }

        private Coroutine<int> co;
        /// <summary>
        /// Only raised here, never cleared; it is left for the subclass's Routine to act on.
        /// </summary>
        protected bool reset;

        public BaseAI(Entity parent)
        {
            // Init is virtual, so a subclass override runs here, before the subclass's own
            // constructor body has run.
            Init(parent);
        }

        protected virtual void Init(Entity parent)
        {
            Parent = parent;

            if (co == null)
            {
                co = Coroutine.Create(Routine(), suspendable: false);
            }
            else
            {
                // On a repeat Init the existing coroutine is kept, and the subclass restarts
                // through the reset flag.
                if (CanGarbageFreeReset)
                {
                    reset = true;
                }
                else
                {
                    // resetWarnings is static and HashSet.Add returns false for a type already
                    // present, so each concrete AI type warns at most once per process.
                    if (resetWarnings.Add(GetType()))
                    {
                        Console.WriteLine($"Reset AI of type '{GetType().Name}' " +
                            $"but that AI type cannot do a garbage free reset. " +
                            $"Consider adding this functionality");
                    }
                    co.Reset();
                }
            }
        }

        public int Tick()
        {
            if (co.Status != CoStatus.Ended)
                return co.Resume().ReturnValue;
            else
                return 0;
        }

        public virtual void PhysicsTick(TimeSpan elapsed) { }
        public virtual void PostPhysicsTick(TimeSpan elapsed) { }

        public virtual ISpriteFrame GetTex(AnimState animState, bool carrying)
        {
            return null;
        }

        // COLLISION EVENTS
        public virtual void OnLand() { }
        public virtual void OnCollideH(RectangleF source) { }
        public virtual void OnCollideV(RectangleF source) { }
        public virtual void OnCollideSlope(double slopeHeight) { }
        public virtual void OnIntersectH(RectangleF source) { }
        public virtual void OnIntersectV(RectangleF source) { }
        public virtual void OnIntersectSlope(double slopeHeight) { }

        protected abstract IEnumerable<int> Routine();

        /// <summary>
        /// True before any coroutine exists or after Routine ends, which is the same point at which
        /// Tick starts returning 0.
        /// </summary>
        public bool Done => co == null || co.Status == CoStatus.Ended;
        protected bool CanGarbageFreeReset { get; set; }

        public TimeEntry AITime => Time.GetCustom(AITimeType);

        public bool AlwaysTickAI { get; set; }

        public virtual void OnActivate() { }
        public virtual void OnDeactivate() { }

        private static HashSet<Type> resetWarnings = new HashSet<Type>();
    }
}
