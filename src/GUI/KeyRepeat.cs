/*
 * Decides whether an input fires this frame. A new input fires at once; the same input then fires
 * again after RepeatDelay, and every RepeatRate while held. Releasing it clears the state.
 */
using System;

namespace RalsaFen.GUI
{
    public class KeyRepeat
    {
        public static readonly TimeSpan RepeatDelay = TimeSpan.FromSeconds(0.5);
        public static readonly TimeSpan RepeatRate = TimeSpan.FromSeconds(0.1);

        public bool TryInput(GameInput input)
        {
            this.LastResult = this._TryInput(input);
            return this.LastResult;
        }

        private bool _TryInput(GameInput input)
        {
            // A different input, including the first one after Stop, fires and re-arms the delay.
            if (this.Input != input)
            {
                this.Start(input);
                return true;
            }

            // Clearing on release makes the next press of the same input count as new.
            if (!input.IsHeld())
            {
                this.Input = default;
                return false;
            }

            if (Time.Real < this.NextRepeat)
                return false;

            // The next repeat is scheduled from now, not from the missed deadline, so a slow frame
            // can't cause a burst of repeats.
            this.NextRepeat = Time.Real + RepeatRate;
            return true;
        }

        public void Start(GameInput input)
        {
            this.Input = input;
            this.NextRepeat = Time.Real + RepeatDelay;
        }

        public void Stop()
        {
            this.Input = default;
            this.LastResult = false;
        }

        public GameInput Input;
        public TimeSpan NextRepeat;
        public bool LastResult;
    }
}
