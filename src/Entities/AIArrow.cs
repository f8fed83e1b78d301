/*
 * Flies an arrow along a timed arc from its spawn point to a target. Once the arc's time is used
 * up, it continues ballistically with gravity until it lands or intersects something, and either
 * one kills it. Reset reinitializes a pooled instance; the routine's outer loop replans the flight
 * whenever the reset flag is raised mid-flight.
 */
using System;
using System.Collections.Generic;
using RalsaFen.Maps;
using Franca;
using Franca.Easing;

namespace RalsaFen.Entities
{
	public class AIArrow : BaseAI {
		public AIArrow(Entity parent, Vector2 target, double baseHeight) : base(parent) {
			CanGarbageFreeReset = true;

			Reset(true, parent, target, baseHeight);
		}

		public void Reset(Entity parent, Vector2 target, double baseHeight) {
			Reset(false, parent, target, baseHeight);
		}

		private void Reset(bool fromConstructor, Entity parent, Vector2 target, double baseHeight) {
			if (!fromConstructor) {
				Init(parent);
			}

			this.target = target;
			this.baseHeight = baseHeight;
		}

		protected override IEnumerable<int> Routine() {
			while (true) {
				reset = false; // Don't immediately reset because of OnReset call this first frame
				double xdif = target.X - Parent.X;
				double ydif = target.Y - Parent.Y;

				// ybase is how high the arc rises above the start. With baseHeight 3 and the
				// target 2 above (ydif -2), ybase is 5.
				double ybase = baseHeight - Math.Min(0, ydif);

				double diflen = new Vector2(xdif, Math.Abs(ydif) + ybase + ydif).Length();

				// Flight time is 0.5 s plus 0.025 s per unit of diflen; a diflen of 20 gives 1.0
				// s.
				TimeSpan time = TimeSpan.FromSeconds(0.5 + 0.025 * diflen);
				// The apex comes later when the target is higher. ydif -10 maps to fraction 1 and
				// ydif 10 maps to 0, and the checks below keep the apex within 20–80% of the
				// flight.
				TimeSpan peak = TimeSpan.FromSeconds(Calc.Lerp(0, time.TotalSeconds, Calc.Clamp(-ydif / 10, -1, 1) / 2 + 0.5));

				if (peak.TotalSeconds < 0.2 * time.TotalSeconds) {
					peak = TimeSpan.FromSeconds(0.2 * time.TotalSeconds);
				} else if (peak.TotalSeconds > 0.8 * time.TotalSeconds) {
					peak = TimeSpan.FromSeconds(0.8 * time.TotalSeconds);
				}

				Vector2 startpos = Parent.Position;
				double peaky = startpos.Y - ybase;

				Vector2 lastpos = Parent.Position;
				double lastsecs = 0;

				// Dummied
				double secsdif = 0.1;
				double xpersec = double.NaN;
				double ypersec = double.NaN;

				double accumulator = 0;

				// Records the displacement of the first 1/60 s step, before any movement happens.
				InitialDir = new Vector2(Calc.Lerp(startpos.X, target.X, interval / time.TotalSeconds) - startpos.X, Calc.Lerp(startpos.Y, peaky, SineEase.Out.Ease(interval / peak.TotalSeconds)) - startpos.Y);

				yield return 1;

				if (!reset) {
					TimeSpan start = Time.Game;

					do {
						double secs = (Time.Game - start).TotalSeconds;
						if (secs > time.TotalSeconds) {
							// On the first frame past the arc, velocity is estimated from the last
							// frame's displacement; secsdif is still 0.1 only if no arc frame ran.
							if (double.IsNaN(xpersec)) {
								xpersec = (Parent.X - lastpos.X) / secsdif;
								ypersec = (Parent.Y - lastpos.Y) / secsdif;
							}
							secsdif = secs - lastsecs;
							accumulator += secsdif;

							// Gravity is applied in fixed 1/240 s ticks, each adding 0.034 to
							// ypersec. Position moves by all time since the last move, so frames
							// shorter than one tick add nothing.
							if (accumulator >= physicsTime) {
								int physicsTicks = Calc.Floor(accumulator / physicsTime);
								accumulator -= physicsTicks * physicsTime;

								ypersec += 0.0085 * physicsTicks * 4;
								Parent.X += xpersec * secsdif;
								Parent.Y += ypersec * secsdif;

								lastsecs = secs;
							}
						} else {
							double newy;
							if (secs >= peak.TotalSeconds) {
								// The descent eases from the apex to target.Y over the remaining
								// time, while X is interpolated linearly over the whole flight.
								double ease = (secs - peak.TotalSeconds) / (time - peak).TotalSeconds;
								newy = Calc.Lerp(peaky, target.Y, SineEase.In.Ease(ease));
							} else {
								double ease = secs / peak.TotalSeconds;
								newy = Calc.Lerp(startpos.Y, peaky, SineEase.Out.Ease(ease));
							}

							lastpos = Parent.Position;
							secsdif = secs - lastsecs;
							Parent.Position = new Vector2(Calc.Lerp(startpos.X, target.X, secs / time.TotalSeconds), newy);

							lastsecs = secs;
						}

						yield return 1;
					} while (!reset);
				}
			}
		}

		public override void OnLand() {
			Parent.Die();
		}

		public override void OnIntersectH(RectangleF source) {
			Parent.Die();
		}

		public override void OnIntersectV(RectangleF source) {
			Parent.Die();
		}

		private const double physicsTime = 1d / 240;
		private const double interval = 1d / 60;

		public Vector2 InitialDir {
			get; set;
		}

		private Vector2 target;
		private double baseHeight;
	}
}
