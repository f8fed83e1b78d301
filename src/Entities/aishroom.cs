/*
 * Pops the parent out of its block first. Then, if Moves is still set at that point, it walks the
 * parent as AIMeander does, allowed to walk off ledges, with FlipOnTouch off and at 0.67 of the
 * meander speed.
 */
using System.Collections.Generic;

namespace RalsaFen.Entities
{
    public class AIShroom : AIMeander
    {
        public AIShroom(Entity parent) : base(parent, true, JVal.Null)
        {
            Moves = true;
            Parent.SpeedScalar *= 0.67;
            this.FlipOnTouch = false;
        }

        protected override IEnumerable<int> Routine()
        {
            foreach (var res in PowerUp.PopOutOfBlock(Parent, false))
            {
                yield return res;
            }
            if (Moves)foreach (var res in base.Routine())
            {
                yield return res;
            }

        }

        public bool Moves { get; set; }
    }
}
