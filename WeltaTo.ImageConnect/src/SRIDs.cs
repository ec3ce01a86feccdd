namespace WeltaTo.ImageConnect
{
    /// <summary>
    /// EPSG codes of the spatial reference systems used by the add-in.
    /// </summary>
    public enum SRIDs
    {
        // Geographic WGS 84 (latitude/longitude).
        WGS84_CODE = 4326
    }

    public static class WGS84Constants
    {
        // Well-known ID (EPSG code) of geographic WGS 84.
        public const int WKID = (int)SRIDs.WGS84_CODE;
    }
}
