using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace WeltaTo.OGCUtility.OGC
{
    /// <summary>
    /// An ordered set of map tiles at a particular scale. See the WMTS 1.0.0 specification.
    /// </summary>
    public class TileMatrix
    {
        /// <summary>
        /// Gets or sets Identifier - use this value in TileMatrix queries
        /// </summary>
        [XmlElement(Namespace=Namespaces.Ows)]
        public string Identifier { get; set; }

        /// <summary>
        /// Gets or sets ScaleDenominator - scale denominator of this tile matrix
        /// </summary>
        public double ScaleDenominator { get; set; }

        /// <summary>
        /// Gets or sets TopLeftCorner - the top left corner of the tile matrix
        /// </summary>
        public PointLatLon TopLeftCorner { get; set; }

        /// <summary>
        /// Gets or sets TileWidth - the width of a map tile in pixels
        /// </summary>
        public int TileWidth { get; set; }

        /// <summary>
        /// Gets or sets TileHeight - the height of a map tile in pixels
        /// </summary>
        public int TileHeight { get; set; }

        /// <summary>
        /// Gets or sets MatrixWidth - The width of the tile map in tiles
        /// </summary>
        public int MatrixWidth { get; set; }

        /// <summary>
        /// Gets or sets MatrixHeight - The height of the tile map in tiles
        /// </summary>
        public int MatrixHeight { get; set; }
    }
}
