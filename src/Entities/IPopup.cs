/*
 * Plays popup animations by PopupAnimType and receives an Apex call carrying an AIPopup and a
 * direction.
 */
using Franca;

namespace RalsaFen.Entities
{
    public interface IPopup
    {
        void PopupAnim(PopupAnimType type);
        void Apex(AIPopup ai, RelativeOctant octant);
    }
}
