/*
 * Starts a camera shake through Core.Shake with the evaluated amount and duration, but only if the
 * parent was visible last frame. It returns true either way.
 */
using System;

namespace RalsaFen.Maps.LayerScript
{
	/// <summary>
	/// Defines a command that starts a shake on the camera.
	/// </summary>
	public class LSCmdShake : LSCommand
	{
		public LSExp Amount;
		public LSExp Time;

		public LSCmdShake(LSToken token, LSExp amount, LSExp time)
			: base(token)
		{
			Amount = amount;
			Time = time;
		}

		public override void Start(LSScript script, LSFunc func, LSRuntime state)
		{
		}

		public override bool Run(LSScript script, LSFunc func, LSRuntime state)
		{
			if (state.Parent.VisibleLastFrame)
			{
				double amount = Amount.Execute(script, func, state);
				// Seconds become ticks, so 0.5 gives 5,000,000 ticks at 10,000,000 ticks per
				// second. The cast drops any fraction smaller than a tick.
				TimeSpan time = TimeSpan.FromTicks((long)(Time.Execute(script, func, state) * TimeSpan.TicksPerSecond));
				Core.Shake.Start((float)amount, Core.CamShakeFrequency, time);
			}
			return true;
		}

		public override string ToString()
		{
			return $"{Token} {Amount} {Time}";
		}
	}
}
