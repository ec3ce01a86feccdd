using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace WeltaTo.OGCUtility.OGC
{
    /// <summary>
    /// Describes a layer (feature type)
    /// </summary>
    public class Layer
    {
        /// <summary>
        /// Gets or sets Title
        /// </summary>
        [XmlElement(Namespace=Namespaces.Ows)]
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets WGS84BoundingBox, Lat Lon coordinates
        /// </summary>
        [XmlElement(Namespace=Namespaces.Ows)]
        public WGS84BoundingBox WGS84BoundingBox { get; set; }

        /// <summary>
        /// Gets or sets Identifier
        /// </summary>
        [XmlElement(Namespace=Namespaces.Ows)]
        public string Identifier { get; set; }

        /// <summary>
        /// Gets or sets the Styles of the layer
        /// </summary>
        [XmlElement("Style")]
        public List<Style> Styles { get; set; }

        /// <summary>
        /// Gets or sets the available formats
        /// </summary>
        [XmlElement("Format")]
        public List<string> Formats {get;set;}

        /// <summary>
        /// Gets or sets the list of Dimensions.  (e.g. the Time dimension)
        /// </summary>
        [XmlElement("Dimension")]
        public List<Dimension> Dimensions { get; set; }

        /// <summary>
        /// Gets or sets the TileMatrixSetLinks
        /// </summary>
        [XmlElement("TileMatrixSetLink")]
        public List<TileMatrixSetLink> TileMatrixSetLinks { get; set; }

    }

}
