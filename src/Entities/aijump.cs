/*
 * Bobs the parent up and down from the Y recorded in OnActivate, on a cycle driven by game time,
 * and exposes Jumping, Falling and Grabbing so other code can tell which part of the bob is under
 * way. The phase advances at 1.5 times JumpSpeedScalar radians per second, so the default of 1.67
 * gives about 2.5 radians per second and a cycle of roughly 2.5 seconds. Without easing, the flags
 * follow the direction Y moved since the last tick; with easing they follow which quarter of the
 * cycle the phase is in.
 */
using System;
using System.Collections.Generic;

namespace RalsaFen.Entities
{
    public class AIJump : BaseAI
    {
        private TimeSpan initialTime;
        private double initialY;
        private bool ease;

        public AIJump(Entity parent, bool ease = false) : base(parent)
        {
            this.ease = ease;

            JumpSpeedScalar = 1.67;
        }

        protected override IEnumerable<int> Routine()
        {
            var lastY = Parent.Y;

            while (true)
            {
                var elapsedSinceStart = Time.Game - initialTime;
                var phase = Franca.Calc.Mod(elapsedSinceStart.TotalSeconds * 1.5 * JumpSpeedScalar, Math.PI * 2);
                var heightAboveStart = 11;
                const double pi = Math.PI;
                if (!ease)
                {
                    // Clamping the cosine to 0..1 lifts the entity 11 units above the start at
                    // phase 0 and holds it at the start for the half of the cycle where the cosine
                    // is negative.
                    var offset = Franca.Calc.Clamp(Math.Cos(phase), 0, 1);
                    Parent.Y = initialY - (offset * heightAboveStart);
                    // Y growing since the last tick counts as falling and Y shrinking as jumping;
                    // no change, as on the flat half of the cycle, clears all three flags.
                    if (lastY < Parent.Y)
                    {
                        Jumping = false;
                        Falling = true;
                        Grabbing = true;
                    }
                    else if (lastY > Parent.Y)
                    {
                        Jumping = true;
                        Falling = false;
                        Grabbing = true;
                    }
                    else
                    {
                        Grabbing = Falling = Jumping = false;
                    }
                }
                else if (phase < pi / 2.0)
                {
                    // In the first quarter the entity descends from 11 units above the start back
                    // down to it.
                    var offset = Franca.Calc.Clamp(Math.Cos(phase), 0, 1);
                    Parent.Y = initialY - (offset * heightAboveStart);
                    Falling = true;
                    Jumping = false;
                    Grabbing = true;
                }
                else if (phase >= 3 * pi / 2.0)
                {
                    // In the last quarter it climbs from the start back toward the peak.
                    var offset = Franca.Calc.Clamp(Math.Cos(phase), 0, 1);
                    Parent.Y = initialY - (offset * heightAboveStart);
                    Falling = false;
                    Jumping = true;
                    Grabbing = true;
                }
                else if (phase >= pi / 2.0 && phase < 3 * pi / 2.0)
                {
                    // intoCos runs from 0 to 1 across the middle half of the cycle, and the sine
                    // times the steep (1 - intoCos)^13 term gives a brief dip past the start that
                    // dies out fast: intoCos 0.05 gives about 1.72 times 0.51, roughly 0.88 units.
                    var intoCos = (phase - pi / 2.0) / pi;
                    var offset = Math.Sin(intoCos * pi) * heightAboveStart * Math.Pow(1 - intoCos, 13);
                    Parent.Y = initialY + offset;
                    Falling = false;
                    Jumping = false;
                    // Grabbing turns off once the dip is past its first fifth and has shrunk below
                    // 0.0625 units.
                    Grabbing = !(intoCos > 0.2 && offset < 0.0625);
                }
                else
                {
                    Parent.Y = initialY;
                    Falling = Grabbing = Jumping = false;
                }
                lastY = Parent.Y;

                yield return 1;
            }
        }

        public override void OnActivate()
        {
            initialTime = Time.Game;
            initialY = Parent.Y;

        }

        public double JumpSpeedScalar { get; set; }
        public bool Jumping { get; protected set; }
        public bool Falling { get; protected set; }
        public bool Grabbing { get; protected set; }

    }
}
