// Stand-in for the Franca engine's LocalizableAttribute (written from its callers).
using System;

namespace Franca.Localization
{
    /// <summary>
    /// Marks a static string field whose text a language table replaces (see <see cref="Localizer"/>),
    /// with a note for translators.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class LocalizableAttribute : Attribute
    {
        public LocalizableAttribute(bool isFormat = false, string description = null)
        {
        }
    }
}
