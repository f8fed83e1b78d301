/*
 * Declares one static string in the partial MapText class holding the Spirit Rush tutorial text.
 */
namespace RalsaFen.Maps
{
    public static partial class MapText
    {
        [Franca.Localization.LocalizableAttribute(false, "Sword dash tutorial")]
        public static string Mtk5techUnlockedDash = "Learned: Spirit Rush!\nHold down [[SPECIAL]] while at full ki-speed to charge, select direction, then release [[SPECIAL]] to activate.";
    }
}
