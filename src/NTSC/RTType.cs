/*
 * Two internal pixel layouts: RGBA, or luminance plus alpha.
 */
namespace RalsaFen.NTSC
{
    internal enum RTType
    {
        RGBA,
        LuminanceAlpha
    }
}
