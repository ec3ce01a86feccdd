using System.ComponentModel;

namespace WeltaTo.ImageConnect.Models
{
    /// <summary>
    /// Types of projections available in this tool
    /// </summary>
    /// <remarks> If the enum definitions are changed then check the value retrieval methods as well as default EnumItems.
    /// At a minimum enum names and Descriptions need to match the API values for the selections to be functional.
    /// The 0 value is the default for each enum type.  The default in API is case sensitive will match the enum name. </remarks>
    public enum Projection
    {
        [Description("Geographic")]
        Geographic = 0,
        [Description("UTM")]
        UTM = 1
    }

    /// <summary>
    /// Types of interpolations available in this tool
    /// </summary>
    public enum Interpolation
    {
        Nearest = 0,
        Bilinear = 1,
        Bicubic = 2
    }

    /// <summary>
    /// Types of resolutions available in this tool
    /// </summary>
    public enum Resolution
    {
        Full = 0,
        Screen = 1,
        RPF = 2
    }

    public enum Compression
    {
        [Description("Tar")]
        Tar = 0,
        [Description("Zip")]
        Zip = 1
    }

    public enum Format
    {
        [Description("GeoTiff")]
        GeoTiff = 0,
        [Description("JPEG")]
        JPEG = 1,
        [Description("NITF2.1")]
        NITF2_1 = 5,
        [Description("NITF2.1 (NCDRD)")]
        NITF2_1_NCDRD = 6,
        [Description("RPF 0.5m")]
        RPF_05 = 7,
        [Description("RPF 1m")]
        RPF_1 = 8,
        [Description("RPF 5m")]
        RPF_5 = 9
    }

    public enum TileSize
    {
        [Description("8192 x 8192")]
        ts8192 = 1,
        [Description("14336 x 14336")]
        ts14336 = 2,
        [Description("16384 x 16384")]
        ts16384 = 3,
        [Description("RPF")]
        tsRPF = 4
    }

    public enum WidthHeight
    {
        [Description("8192 x 8192")]
        ts8192 = 8192,
        [Description("14336 x 14336")]
        ts14336 = 14336,
        [Description("16384 x 16384")]
        ts16384 = 16384,
        [Description("RPF")]
        tsRPF = 8192
    }
}
