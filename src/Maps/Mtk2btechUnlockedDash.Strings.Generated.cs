/*
 * Declares one static string in the partial MapText class holding the tutorial text for the
 * Refresh upgrade.
 */
namespace RalsaFen.Maps
{
    public static partial class MapText
    {
        [Franca.Localization.LocalizableAttribute(false, "Refresh upgrade tutorial")]
        public static string Mtk2btechUnlockedDash = "Upgraded: Refresh!\nThis ability now also refreshes all special moves after stomping or striking an enemy while airborne.";
    }
}
