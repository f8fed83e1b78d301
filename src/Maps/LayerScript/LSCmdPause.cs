using System;

namespace RalsaFen.Maps.LayerScript
{
	/// <summary>
	/// Defines a command that suspends the script for the specified duration.
	/// </summary>
	public class LSCmdPause : LSCommand
	{
		/// <summary>
		/// Duration of the pause, in seconds.
		/// </summary>
		public LSExp Time;

		public LSCmdPause(LSToken token, LSExp time)
			 : base(token)
		{
			Time = time;
		}

		public override void Start(LSScript script, LSFunc func, LSRuntime state)
		{
		}

		public override bool Run(LSScript script, LSFunc func, LSRuntime state)
		{
			// Seconds are converted to ticks. For example, 1.5 gives 15,000,000 ticks.
			TimeSpan paused = TimeSpan.FromTicks((long)(Time.Execute(script, func, state) * TimeSpan.TicksPerSecond));

			// Subtracting the pause carries any leftover time into the next command.
			if (state.Elapsed >= paused)
			{
				state.Elapsed -= paused;
				return true;
			}
			return false;
		}

		public override string ToString()
		{
			return $"{Token} {Time}";
		}
	}
}
