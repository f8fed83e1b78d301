/*
 * Names a position in a command list. It does nothing when run and returns true, while jumps find
 * their targets through the function's Labels table.
 */
namespace RalsaFen.Maps.LayerScript
{
	public class LSCmdLabel : LSCommand
	{
		public string LabelName;

		public LSCmdLabel(LSToken token, string labelName)
			 : base(token)
		{
			LabelName = labelName;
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
			return $"{Token} {LabelName}";
		}
	}
}
