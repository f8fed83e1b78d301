/*
 * Holds a function name taken from its token. Start does nothing and Run returns true at once, so
 * running it has no effect.
 */
namespace RalsaFen.Maps.LayerScript
{
	public class LSCmdFunc : LSCommand
	{
		public string Name;

		public LSCmdFunc(LSToken token, string name)
			: base(token)
		{
			Name = name;
		}

		public override void Start(LSScript script, LSFunc func, LSRuntime state)
		{
		}

		public override bool Run(LSScript script, LSFunc func, LSRuntime state)
		{
			return true;
		}

		public override string ToString()
		{
			return $"{Token} {Name}";
		}
	}
}
