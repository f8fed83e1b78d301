/*
 * Internal screen presets, from no screen to flat or curved CRTs with or without scanlines.
 */
namespace RalsaFen.NTSC
{
    internal enum ScreenPreset
    {
        NoScreen,
        FlatCRT,
        FlatCRTNoScanlines,
        CurvedCRT,
        CurvedCRTNoScanlines,
        OldButSomehowStillWidescreenCRT,
    }
}
