/*
 * Declares one static string in the partial MapText class holding the tutorial text for learning
 * Refresh.
 */
namespace RalsaFen.Maps
{
    public static partial class MapText
    {
        [Franca.Localization.LocalizableAttribute(false, "Rejump mechanic tutorial")]
        public static string Mtk1techUnlockedRefresh = "Learned: Refresh!\nHitting an enemy with a melee attack while airborne allows Kiri to jump again.";
    }
}
