/*
 * Names two OGC service kinds, WFS as 1 and WMTS as 2.
 */
namespace WeltaTo.OGCUtility.OGC
{
    public enum ServiceType
    {
        WFS = 1,
        WMTS = 2
    }
}
