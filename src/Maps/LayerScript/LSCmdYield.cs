namespace RalsaFen.Maps.LayerScript
{
	/// <summary>
	/// Defines a layer-script command that suspends execution of the script
	/// after one frame.
	/// </summary>
	/// <remarks>
	/// <para>Not sure why this command is even implemented, as "wait" calls should be sufficient for the same purpose.</para>
	/// </remarks>
	/// <param name="token">Tells where this command was declared in the layer script, so that errors can be reported properly.</param>
	public class LSCmdYield : LSCommand
	{
		bool yielded;

		public LSCmdYield(LSToken token)
			: base(token)
		{
		}

		/// <summary>
		/// Resets the flag so the command can be reused across runs.
		/// </summary>
		public override void Start(LSScript script, LSFunc func, LSRuntime state)
		{
			yielded = false;
		}

		/// <summary>
		/// Returns false on the first Run and true on the next, holding the script for one step.
		/// </summary>
		public override bool Run(LSScript script, LSFunc func, LSRuntime state)
		{
			bool wasYield = yielded;
			yielded = true;
			return wasYield;
		}

		public override string ToString()
		{
			return Token.ToString();
		}
	}
}
