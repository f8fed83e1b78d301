// Stand-in for the Franca engine's LocMetadataAttribute (written from its callers).
using System;

namespace Franca.Localization
{
    /// <summary>
    /// A key/value note for translators on a localizable field, such as the character who speaks
    /// the line.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class LocMetadataAttribute : Attribute
    {
        public LocMetadataAttribute(string key, string value, bool character = false)
        {
        }
    }
}
