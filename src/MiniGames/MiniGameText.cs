using Franca.Localization;

namespace RalsaFen.MiniGames
{
    /// <summary>
    /// Localized text for minigame scripts, by identifier: a localizable string field with that
    /// key (such as "RalsaFen.Maps.MapText.Name"), else the generated text map; an identifier
    /// that names neither is returned as it is.
    /// </summary>
    public static class MiniGameText
    {
        public static string GetStringFromIdentifier(string ident)
        {
            foreach (var field in Localizer.GetFields(ident))
            {
                if (field.FieldType == typeof(string))
                    return (string)field.GetValue(null);
            }
            var getter = GeneratedLocalization.TextMap.GetTextGetter(ident);
            return getter != null ? getter() : ident;
        }
    }
}
