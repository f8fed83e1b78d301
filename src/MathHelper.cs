/*
 * Takes the fractional part of 187 × elapsed seconds as t, then lerps from min to max, giving
 * rapid flicker.
 */
using System;
using Franca;

namespace RalsaFen
{
	public static class MathHelper
	{
		public static double Flicker(TimeSpan time, double min = 0.0, double max = 1.0)
		{
			double t = (
				(time.TotalSeconds * 127) +
				(time.TotalSeconds * 53) +
				(time.TotalSeconds * 7)) % 1.0;
			return Calc.Lerp(min, max, t);
		}
	}
}
