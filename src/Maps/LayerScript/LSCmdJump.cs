using System.Linq;
using Franca;

namespace RalsaFen.Maps.LayerScript
{
	/// <summary>
	/// Defines a command in which the script continues from the label
	/// specified if the condition is true.
	/// </summary>
	public class LSCmdJump : LSCommand
	{
		public string Target;
		public LSExp Condition;

		public LSCmdJump(LSToken token, string target, LSExp condition)
			: base(token)
		{
			Target = target;
			Condition = condition;
		}

		public override void Start(LSScript script, LSFunc func, LSRuntime state)
		{
		}

		public override bool Run(LSScript script, LSFunc func, LSRuntime state)
		{
			// With no condition the jump always happens. An unknown label falls through silently.
			double cond = 1;
			if (Condition != null)
				cond = Condition.Execute(script, func, state);
			if (cond != 0 && func.Labels.TryGetValue(Target, out var labelval))
				state.CmdIndex = labelval.CmdIndex;
			return true;
		}

		public override string ToString()
		{
			if (Condition != null)
				return $"{Token} {Target} {Condition}";
			return $"{Token} {Target}";
		}
	}
}
