/*
 * Runs the base meander routine only if Moves, which starts true, is set when the routine begins;
 * otherwise the routine ends at once.
 */
using System.Collections.Generic;

namespace RalsaFen.Entities
{
	public class AIPowerUpMeander : AIMeander
	{
		public AIPowerUpMeander(Entity parent, bool walkOffLedgesDefault, JVal json)
			: base(parent, walkOffLedgesDefault, json, 0.0)
		{
			Moves = true;
		}

		protected override IEnumerable<int> Routine()
		{
			if (Moves)
			{
				foreach (var i in base.Routine())
					yield return i;
			}
		}

		public bool Moves
		{ get; set; }
	}
}
