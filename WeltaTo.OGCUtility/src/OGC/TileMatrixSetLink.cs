using System.Xml.Serialization;
using System.Xml.Schema;

namespace WeltaTo.OGCUtility.OGC
{
    /// <summary>
    /// An identifier for the tile matrix in a layer to use
    /// </summary>
    public class TileMatrixSetLink
    {
        /// <summary>
        /// Gets or sets TileMatrixSet identifier
        /// </summary>
        public string TileMatrixSet { get; set; }

    }
}
