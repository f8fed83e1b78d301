// Stand-in for the Franca engine's LocalizableClassOrderAttribute (written from its callers).
using System;

namespace Franca.Localization
{
    /// <summary>
    /// Gives a class of localizable fields a key that sorts it among the others.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class LocalizableClassOrderAttribute : Attribute
    {
        public LocalizableClassOrderAttribute(string orderKey)
        {
            this.OrderKey = orderKey;
        }

        public string OrderKey { get; }
    }
}
