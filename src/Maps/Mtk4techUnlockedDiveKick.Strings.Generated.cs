/*
 * Declares one static string in the partial MapText class holding the Fullmetal Geta tutorial
 * text.
 */
namespace RalsaFen.Maps
{
    public static partial class MapText
    {
        [Franca.Localization.LocalizableAttribute(false, "Full metal geta (dive kick) tutorial")]
        public static string Mtk4techUnlockedDiveKick = "Learned: Fullmetal Geta!\nJump, then press [[DOWN]] and [[SPECIAL]] to activate.";
    }
}
