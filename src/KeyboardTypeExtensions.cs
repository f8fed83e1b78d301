/*
 * Gives each keyboard layout option its display text and lists the layout values in numeric order.
 */
using System;
using System.Linq;
using Franca;
using Franca.Localization;

namespace RalsaFen;

public static class KeyboardTypeExtensions
{
    [Localizable(false, "Option is set to automatic keyboard layout")]
    public static string AutoText = "Auto";
    [Localizable(false, "Option is set to QWERTY keyboard layout")]
    public static string QwertyText = "QWERTY";
    [Localizable(false, "Option is set to QWERTZ keyboard layout")]
    public static string QwertzText = "QWERTZ";
    [Localizable(false, "Option is set to AZERTY keyboard layout")]
    public static string AzertyText = "AZERTY";

    /// <summary>
    /// Layout values sorted by their integer value.
    /// </summary>
    public static readonly KeyboardType[] EnumValues = EnumHelper.GetValues<KeyboardType>().OrderBy((KeyboardType v) => (int)v).ToArray();

    /// <summary>
    /// Known layouts return their static text. Any other value writes a notice to the console and
    /// falls back to the enum's name.
    /// </summary>
    public static string GetOptionText(this KeyboardType type)
    {
        switch (type)
        {
            case KeyboardType.Auto:
                return AutoText;
            case KeyboardType.Qwerty:
                return QwertyText;
            case KeyboardType.Qwertz:
                return QwertzText;
            case KeyboardType.Azerty:
                return AzertyText;
        }

        string str = type.ToStringCached((int)type);
        Console.WriteLine(StringCache.Format("Localization text unavailable for KeyboardType '{0}'", str));
        return str;
    }
}
