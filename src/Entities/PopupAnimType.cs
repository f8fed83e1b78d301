/*
 * Names the three popup animation phases passed to IPopup.PopupAnim.
 */
namespace RalsaFen.Entities
{
    public enum PopupAnimType {
        Ascend,
        PostAscend,
        Descend,
    }
}
