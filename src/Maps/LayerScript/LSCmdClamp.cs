namespace RalsaFen.Maps.LayerScript
{
	/// <summary>
	/// Defines a command that immediately clamps the camera within these specified bounds.
	/// This will override any existing clamping.
	/// </summary>
	public class LSCmdClamp : LSCommand
	{
		/// <summary>
		/// Left boundary of the bounds
		/// </summary>
		public LSExp XMin;
		
		/// <summary>
		/// Up boundary of the bounds
		/// </summary>
		public LSExp YMin;
		
		/// <summary>
		/// Right boundary of the bounds
		/// </summary>
		public LSExp XMax;
		
		/// <summary>
		/// Bottom boundary of the bounds
		/// </summary>
		public LSExp YMax;

		public LSCmdClamp(LSToken token, LSExp xmin, LSExp ymin, LSExp xmax, LSExp ymax)
			: base(token)
		{
			XMin = xmin;
			YMin = ymin;
			XMax = xmax;
			YMax = ymax;
		}

		public override void Start(LSScript script, LSFunc func, LSRuntime state)
		{
		}

		public override bool Run(LSScript script, LSFunc func, LSRuntime state)
		{
			// A missing bound or a string literal such as "nil" clears that bound instead of
			// setting it.
			if (XMin == null || XMin is LSExpStringLit)
				state.Parent.MinX = null;
			else
				state.Parent.MinX = XMin.Execute(script, func, state);

			if (YMin == null || YMin is LSExpStringLit)
				state.Parent.MinY = null;
			else
				state.Parent.MinY = YMin.Execute(script, func, state);

			if (XMax == null || XMax is LSExpStringLit)
				state.Parent.MaxX = null;
			else
				state.Parent.MaxX = XMax.Execute(script, func, state);

			if (YMax == null || YMax is LSExpStringLit)
				state.Parent.MaxY = null;
			else
				state.Parent.MaxY = YMax.Execute(script, func, state);

			// Finishes in a single step, so the clamp applies in the same frame.
			return true;
		}

		public override string ToString()
		{
			var xmin = (XMin?.ToString() ?? "\"nil\"");
			var ymin = (YMin?.ToString() ?? "\"nil\"");
			var xmax = (XMax?.ToString() ?? "\"nil\"");
			var ymax = (YMax?.ToString() ?? "\"nil\"");

			return
				$"{Token} {xmin} {ymin} {xmax} {ymax}";
		}
	}
}
