/*
 * Declares one static string in the partial MapText class holding the Blade Dash tutorial text.
 */
namespace RalsaFen.Maps
{
    public static partial class MapText
    {
        [Franca.Localization.LocalizableAttribute(false, "Blade dash (horizontal charge move) tutorial")]
        public static string Mtk2techUnlockedDash = "Learned: Blade Dash!\nPress [[SPECIAL]] while holding forward to activate.";
    }
}
