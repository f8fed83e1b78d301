/*
 * Writes each argument to the console followed by a space, then ends the line, and always returns
 * true. With no arguments it prints only an empty line.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalsaFen.Maps.LayerScript
{
	public class LSCmdPrint : LSCommand
	{
		public List<LSExp> Args;

		public LSCmdPrint(LSToken token, List<LSExp> args)
			: base(token)
		{
			Args = args;
		}

		public override void Start(LSScript script, LSFunc func, LSRuntime state)
		{
		}

		public override bool Run(LSScript script, LSFunc func, LSRuntime state)
		{
			foreach (var exp in Args)
			{
				// Literals print as their text, because executing one would yield only its length.
				if (exp is LSExpStringLit strlit)
					Console.Write(strlit.Literal);
				else
					Console.Write(exp.Execute(script, func, state).ToStringInvariant());
				Console.Write(" ");
			}
			Console.WriteLine();
			return true;
		}

		public override string ToString()
		{
			return $"{Token} {string.Join(" ", Args.Select(a => a.ToString()))}";
		}
	}
}
