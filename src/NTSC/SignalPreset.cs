/*
 * Internal video signal presets, ranging from pristine RGB to bad reception.
 */
namespace RalsaFen.NTSC
{
    internal enum SignalPreset
    {
        PristineRGB,
        SVideo,
        Composite,
        BadReception,
        Spoopy,
    }
}
