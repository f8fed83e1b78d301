/*
 * Evaluates its expression each time it runs and stores the resulting number under VarName through
 * the runtime's SetVar. It then returns true so the script continues.
 */
namespace RalsaFen.Maps.LayerScript
{
	public class LSCmdSet : LSCommand
	{
		public string VarName;
		public LSExp Expression;

		public LSCmdSet(LSToken token, string varName, LSExp expression)
			 : base(token)
		{
			VarName = varName;
			Expression = expression;
		}

		public override void Start(LSScript script, LSFunc func, LSRuntime state)
		{
		}

		public override bool Run(LSScript script, LSFunc func, LSRuntime state)
		{
			double value = Expression.Execute(script, func, state);
			state.SetVar(VarName, value);
			return true;
		}

		public override string ToString()
		{
			return $"{Token} {VarName} {Expression}";
		}
	}
}
