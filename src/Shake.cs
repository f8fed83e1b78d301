/*
 * Produces a jittering offset that weakens or strengthens over a set time, with a new random
 * direction chosen at a fixed interval. Start arms it, and Update advances it by elapsed time and
 * returns the offset. Stop, or running past the duration, sets the offset to zero.
 */
using System;
using Franca;
using Franca.Easing;

namespace RalsaFen
{
    public class Shake
    {
        float amount;
        float time;
        int shake;
        float duration;
        float frequency;
        Random random;
        Vector2 vector;
        Vector2 direction;

        public Shake(Random random = null)
        {
            direction = Vector2.UnitX;
            // Because amount is still zero here, the vector stays zero until Start.
            vector = direction * amount;
            this.random = random ?? new RNG();
        }

        public void Start(float amount, TimeSpan frequency, TimeSpan duration)
        {
            time = 0;
            shake = 0;
            this.duration = (float)duration.TotalSeconds;
            this.amount = amount;
            this.frequency = (float)frequency.TotalSeconds;

            direction = GetDirection();

            vector = direction * amount;
        }

        public void Stop()
        {
            this.duration = 0;
            this.amount = 0;
            this.vector = Vector2.Zero;
            this.time = 0;
        }

        public Vector2 Update(TimeSpan elapsed)
        {
            var sec = (float)elapsed.TotalSeconds;

            time += sec;

            // Before any Start, duration is zero, so Update returns zero at once. Stop sets
            // duration and time to zero, which also makes Ended true.
            if(time >= duration)
            {
                time = duration;
                vector = Vector2.Zero;
                return vector;
            }
            
            float alpha;

            // Without Reversed the strength is one minus Calc.Alpha. Ease, when set, reshapes that
            // value before it scales amount.
            if (Reversed)
                alpha = (float) Calc.Alpha(time, duration);
            else
                alpha = 1.0f - (float) Calc.Alpha(time, duration);

            if (Ease != null)
                alpha = Ease.EaseF(alpha);

            var amt = (amount * alpha);

            // Counts whole intervals passed: with frequency 0.05 s and time 0.12 s the count is 2,
            // and the direction changes only when the count rises.
            var newShake = (int)(time / frequency);

            if(newShake > shake)
            {
                shake = newShake;
                    
                direction = GetDirection();
            }

            vector = direction * amt;

            return vector;
        }

        Vector2 GetDirection()
        {
            return Vector2.Random(random);
        }

        public Vector2 Vector
        {
            get { return vector; }
        }

        public bool Ended
        {
            get { return time >= duration; }
        }

        public bool Reversed
        {
            get;
            set;
        }

        public EasingFormula Ease
        {
            get;
            set;
        }
    }
}
