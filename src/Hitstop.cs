/*
 * Runs a short real-time slowdown: Stop starts or extends it, and TimeScalar returns an eased time
 * scale until the span ends, then clears itself.
 */
using System;
using Franca;
using Franca.Easing;

namespace RalsaFen
{
public static class Hitstop
{
	private static Franca.Easing.EasingFormula ease = CircleEase.In;

	private static bool active = false;
	private static TimeSpan startTime;
	private static TimeSpan duration;

	public static float TimeScalar {
		get {
			if (!active || !Core.Hitstop || duration == TimeSpan.Zero) return 1.0f;
			var realTime = Time.Real;
			if (realTime - startTime > duration) {
				Clear();
				return 1.0f;
			}
			// Alpha runs from 0 to 1 across the stop, so the eased scale changes over the stop's
			// length.
			var alpha = Calc.Alpha(realTime - startTime, duration, true);
			return ease.EaseF(alpha);
		}
	}

	public static void Clear()
	{
		active = false;
	}

	public static void Stop(int frames)
	{
		if (frames <= 0) return;

		TimeSpan amount = TimeSpan.FromSeconds(frames * (1/60.0));
		if (active) {
			// This is the time still left beyond the new stop's length; e.g. with 6 frames left
			// and a 4-frame stop, left is 2 frames and the new duration is 6 frames from now. A
			// new stop never cuts the remaining time short.
			TimeSpan left = (startTime + duration) - (Time.Real + amount);
			if (left <= TimeSpan.Zero) {
				duration = amount;
			} else {
				duration = amount + left;
			}
			startTime = Time.Real;
		} else {
			active = true;
			startTime = Time.Real;
			duration = amount;
		}
	}
}

}
