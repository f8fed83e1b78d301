/*
 * Chained variable scopes: lookups walk up through the parents and yield 0 when no scope has the
 * name. Writes go only to the local table, shadowing the parents, and Clear empties this scope and
 * all ancestors.
 */
using System.Collections.Generic;

namespace RalsaFen.Maps.LayerScript
{
	public class LSScope
	{
		public LSScope Parent;
		public Dictionary<string, double> Vars;

		public LSScope(LSScope parent)
		{
			Parent = parent;
			Vars = new Dictionary<string, double>();
		}

		public void Clear()
		{
			Vars.Clear();
			if (Parent != null)
				Parent.Clear();
		}

		public double GetVar(string ident, LSFunc func)
		{
			double value;
			if (!Vars.TryGetValue(ident, out value))
			{
				if (Parent == null)
					return 0;
				return Parent.GetVar(ident, func);
			}
			return value;
		}

		public void SetVar(string ident, double value)
		{
			Vars[ident] = value;
		}
	}
}
