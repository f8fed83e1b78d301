/*
 * Sets the parent's camera origin once, in Start, and Run returns true at once. A missing X or Y
 * expression counts as 0.
 */
using System;
using Franca;

namespace RalsaFen.Maps.LayerScript
{
	/// <summary>
	/// Defines a command that sets the camera offset in pixels, gradually, or not at all.
	/// </summary>
	public class LSCmdSetOrg : LSCommand
	{
		public LSExp X;
		public LSExp Y;

		public LSCmdSetOrg(LSToken token, LSExp x, LSExp y)
			 : base(token)
		{
			X = x;
			Y = y;
		}

		public override void Start(LSScript script, LSFunc func, LSRuntime state)
		{
			double x = X != null ? X.Execute(script, func, state) : 0.0;
			double y = Y != null ? Y.Execute(script, func, state) : 0.0;
			var xy = new Vector2(x, y);
			// Absolute mode clamps (x, y) directly. Otherwise the values are added to the current
			// Offset, so an Offset of (10, 5) with x = 3 and y = 0 clamps (13, 5).
			if (Token.Type == LSTokenType.SetOrgAbs)
				state.Parent.Origin = Clamp(xy, state.Parent);
			else
				state.Parent.Origin = Clamp(state.Parent.Offset + xy, state.Parent);
		}

		public override bool Run(LSScript script, LSFunc func, LSRuntime state)
		{
			return true;
		}

		public override string ToString()
		{
			return $"{Token} {X} {Y}";
		}
	}
}
