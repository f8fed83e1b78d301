/*
 * Holds per-instance animation playback state: a fractional frame position, a looped flag and the
 * last frame seen. It also holds a switch for whether named animation events may fire.
 * ChangeAllowEvents sets that switch and returns a disposable that restores the earlier value, so
 * it fits a using block. Reset clears playback state only, while Reinitialize also turns events
 * back on and drops every subscriber.
 */
using System;

namespace RalsaFen.Sprites
{
    public class AnimState
    {
        public double Frame;
        public bool HasAnimLooped;
        /// <summary>
        /// -1 means no frame has been recorded yet; the constructor and Reset both restore it.
        /// </summary>
        public int LastFrame;

        public bool AllowEvents;

        public readonly struct EventsChanger : IDisposable
        {
            private readonly AnimState parent;
            private readonly bool prevValue;

            public EventsChanger(AnimState parent, bool prevValue)
            {
                this.parent = parent;
                this.prevValue = prevValue;
            }

            public void Dispose()
            {
                // A default EventsChanger has no parent, so disposing it does nothing.
                if (parent == null)
                    return;

                parent.AllowEvents = prevValue;
            }
        }

        public delegate void AnimEventDelegate(string name);
        public event AnimEventDelegate OnAnimEvent;

        public AnimState()
        {
            LastFrame = -1;
            AllowEvents = true;
        }

        /// <summary>Changes the <see cref="AllowEvents"/> field, returning an object that can be Disposed to return the field back to its previous value.</summary>
        public EventsChanger ChangeAllowEvents(bool value)
        {
            var prev = new EventsChanger(this, AllowEvents);
            AllowEvents = value;
            return prev;
        }

        public void TriggerEvent(string name)
        {
            var handler = OnAnimEvent;
            if (handler != null)
                handler(name);
        }

        public void Reinitialize()
        {
            Reset();
            AllowEvents = true;
            OnAnimEvent = null;
        }

        public void Reset()
        {
            LastFrame = -1;
            Frame = 0;
            HasAnimLooped = false;
        }

        public override string ToString()
        {
            return $"{(int) Frame} ({HasAnimLooped})";
        }
    }
}
