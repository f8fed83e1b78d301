/*
 * Runs the shared pop-out-of-block sequence for its parent, forwarding each yielded value, and
 * finishes when that sequence ends.
 */
using System.Collections.Generic;
using RalsaFen;

namespace RalsaFen.Entities
{
    public class AIFist : BaseAI
    {
        public AIFist(Entity parent) : base(parent)
        {
        }

        protected override IEnumerable<int> Routine()
        {
            foreach (var state in PowerUp.PopOutOfBlock(Parent)) yield return state;
        }
    }
}
