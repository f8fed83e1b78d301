using System;
using System.Linq;

namespace RalsaFen.Maps.LayerScript
{
	/// <summary>
	/// Uses a nifty formula to approximate easing the camera from left to right.
	/// </summary>
	public class CircleXYEase : Franca.Easing.EasingFormula
	{
		static readonly CircleXYEase x = new CircleXYEase(CircMode.X);
		static readonly CircleXYEase y = new CircleXYEase(CircMode.Y);

		public CircleXYEase(CircMode mode)
			: base(null)
		{
			Type = mode;
		}

		public CircMode Type { get; private set; }

		/// <summary>
		/// Get an instance of a circular easing formula for the X-axis.
		/// </summary>
		public static CircleXYEase X => x;
		/// <summary>
		/// Get an instance of a circular easing formula for the Y-axis.
		/// </summary>
		public static CircleXYEase Y => y;

		/// <summary>
		/// The base formula is linear; callers use FormulaX and FormulaY for the per-axis curves.
		/// </summary>
		protected override double Formula(double t) => t;

		/// <summary>
		/// The matching axis eases out with sine; the other eases in with 1 - cos. At t = 0.5 these
		/// give about 0.707 and 0.293.
		/// </summary>
		public double FormulaX(double t)
		{
			if (Type == CircMode.X)
				return Math.Sin(t * Math.PI * 0.5);
			else
				return 1.0 - Math.Cos(t * Math.PI * 0.5);
		}

		public double FormulaY(double t)
		{
			if (Type == CircMode.Y)
				return Math.Sin(t * Math.PI * 0.5);
			else
				return 1.0 - Math.Cos(t * Math.PI * 0.5);
		}

		/// <summary>
		/// Specifies the mode of a circle easing function.
		/// </summary>
		public enum CircMode
		{
			/// <summary>
			/// Represents the regular camera easing function.
			/// </summary>
			X,
			/// <summary>
			/// Represents the vertical snapping easing function.
			/// Not entirely correct but it was a lot easier to approximate.
			/// </summary>
			Y,
		}
	}
}
