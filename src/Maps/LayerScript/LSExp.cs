/*
 * Expression nodes for layer scripts, each computing a double from the script, the function and
 * the runtime state. Unary and binary nodes evaluate their child nodes first, then apply an
 * operator chosen by its name string. Truth values are numbers: comparisons yield 1 or 0, and the
 * logic operators treat only exactly 1 as true. Variable reads go through the runtime state, and
 * ToString renders nodes as parenthesized prefix text.
 */
using System;
using System.Linq;

namespace RalsaFen.Maps.LayerScript
{
	public abstract class LSExp
	{
		protected LSExp()
		{
		}

		public abstract double Execute(LSScript script, LSFunc func, LSRuntime state);
	}

	public class LSExpUnary : LSExp
	{
		public string Func;
		public LSExp Exp;

		public LSExpUnary(string func, LSExp exp)
		{
			Func = func;
			Exp = exp;
		}
		
		public override double Execute(LSScript script, LSFunc func, LSRuntime state)
		{
			// A missing operand counts as 0.
			var v = Exp == null ? 0 : Exp.Execute(script, func, state);
			switch (Func)
			{
			// Unknown operator names are logged and yield 0, so the script keeps running.
			default:
				Console.WriteLine("Unimplemented unary operator '" + Func + "' in script file");
				return 0;

			case "+": return v;
			case "-": return -v;
			// Only exactly 1 counts as true here: not 1 gives 0, but not 2 gives 1.
			case "not": return v == 1 ? 0 : 1;

			case "abs": return Math.Abs(v);
			case "acos": return Math.Acos(v);
			case "asin": return Math.Asin(v);
			case "atan": return Math.Atan(v);
			case "ceil": return Math.Ceiling(v);
			case "cos": return Math.Cos(v);
			case "exp": return Math.Exp(v);
			case "floor": return Math.Floor(v);
			// Halves round away from zero, so 2.5 gives 3 and -2.5 gives -3.
			case "round": return Math.Round(v, MidpointRounding.AwayFromZero);
			case "sign": return Math.Sign(v);
			case "sin": return Math.Sin(v);
			case "sqrt": return Math.Sqrt(v);
			case "tan": return Math.Tan(v);
			case "trunc": return Math.Truncate(v);
			}
		}

		public override string ToString()
		{
			return $"({Func} {Exp})";
		}
	}

	public class LSExpDeref : LSExp
	{
		public string Ident;

		public LSExpDeref(string ident)
		{
			Ident = ident;
		}

		public override double Execute(LSScript script, LSFunc func, LSRuntime state)
		{
			return state.GetVar(Ident, func);
		}

		public override string ToString()
		{
			return Ident;
		}
	}

	public class LSExpBinary : LSExp
	{
		public string Func;
		public LSExp Lhs;
		public LSExp Rhs;

		public LSExpBinary(string func, LSExp lhs, LSExp rhs)
		{
			Func = func;
			Lhs = lhs;
			Rhs = rhs;
		}
		
		public override double Execute(LSScript script, LSFunc func, LSRuntime state)
		{
			// Both sides are always evaluated, so and/or do not short-circuit.
			var l = Lhs == null ? 0 : Lhs.Execute(script, func, state);
			var r = Rhs == null ? 0 : Rhs.Execute(script, func, state);
			switch (Func)
			{
			default:
				Console.WriteLine("Unimplemented binary operator '" + Func + "' in script file");
				return 0;

			case "+": return l + r;
			case "-": return l - r;
			case "*": return l * r;
			// This is double division, so dividing by 0 gives infinity or NaN instead of throwing.
			case "/": return l / r;
			case "and": return (l == 1 && r == 1) ? 1 : 0;
			case "or": return (l == 1 || r == 1) ? 1 : 0;
			case "==": return l == r ? 1 : 0;
			case "!=": return l != r ? 1 : 0;
			case "<": return l < r ? 1 : 0;
			case ">": return l > r ? 1 : 0;
			case "<=": return l <= r ? 1 : 0;
			case ">=": return l >= r ? 1 : 0;
			case "atan2": return Math.Atan2(l, r);
			// Takes the logarithm of l in base r, so (log 8 2) gives 3.
			case "log": return Math.Log(l, r);
			case "max": return Math.Max(l, r);
			case "min": return Math.Min(l, r);
			case "pow": return Math.Pow(l, r);
			}
		}

		public override string ToString()
		{
			return $"({Func} {Lhs} {Rhs})";
		}
	}

	public class LSExpStringLit : LSExp
	{
		public string Literal;

		public LSExpStringLit(string literal)
		{
			Literal = literal;
		}

		/// <summary>
		/// A string literal's numeric value is its length, so "abc" gives 3. Commands that need the
		/// text test for this type instead of executing it.
		/// </summary>
		public override double Execute(LSScript script, LSFunc func, LSRuntime state)
		{
			return Literal.Length;
		}

		public override string ToString()
		{
			return Literal;
		}
	}

	public class LSExpValue : LSExp
	{
		public double Value;

		public LSExpValue(double value)
		{
			Value = value;
		}

		public override double Execute(LSScript script, LSFunc func, LSRuntime state)
		{
			return Value;
		}

		public override string ToString()
		{
			return Value.ToStringInvariant();
		}
	}
}
