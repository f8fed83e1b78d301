/*
 * Declares one static string in the partial MapText class holding the Rising Strike tutorial text.
 */
namespace RalsaFen.Maps
{
    public static partial class MapText
    {
        [Franca.Localization.LocalizableAttribute(false, "Rising strike (dragon punch like move) tutorial")]
        public static string Mtk3techUnlockedRisingStrike = "Learned: Rising Strike!\nPress [[UP]] and [[SPECIAL]] to activate.";
    }
}
