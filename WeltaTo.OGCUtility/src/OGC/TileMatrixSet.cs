using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace WeltaTo.OGCUtility.OGC
{
    /// <summary>
    /// Describes an ordered collection of map tiles at various scales. See the WMTS 1.0.0 specification
    /// </summary>
    public class TileMatrixSet
    {
        /// <summary>
        /// Gets or sets Identifier - use this value in TileMatrixSize queries
        /// </summary>
        [XmlElement(Namespace=Namespaces.Ows)]
        public string Identifier { get; set; }

        /// <summary>
        /// Gets or sets SupportedCRS - EPSG code indicating the Spatial Reference System of the tile matrices.  
        /// This is typically "urn:ogc:def:crs:EPSG::4326"
        /// </summary>
        [XmlElement(Namespace=Namespaces.Ows)]
        public string SupportedCRS { get; set; }

        /// <summary>
        /// Gets or sets the TileMatrices - a list of tile matrices, one for each level of detail in the tile map. 
        /// </summary>
        [XmlElement("TileMatrix")]
        public List<TileMatrix> TileMatrices { get; set; }
    }
}
