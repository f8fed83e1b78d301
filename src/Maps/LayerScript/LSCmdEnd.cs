namespace RalsaFen.Maps.LayerScript
{
	/// <summary>
	/// Defines a command that immediately ends the script.
	/// </summary>
	public class LSCmdEnd : LSCommand
	{
		public LSCmdEnd(LSToken token)
			: base(token)
		{
		}

		public override void Start(LSScript script, LSFunc func, LSRuntime state)
		{
			// nothing to do
		}

		/// <summary>
		/// Always returns false, so the command never completes on its own.
		/// </summary>
		public override bool Run(LSScript script, LSFunc func, LSRuntime state)
		{
			return false;
		}

		public override string ToString()
		{
			return Token.ToString();
		}
	}
}
