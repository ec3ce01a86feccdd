using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace WeltaTo.OGCUtility.OGC
{
    /// <summary>
    /// Describes a feature type (and hence a layer).
    /// </summary>
    /// <remarks>Part of WFS 1.1.0 and 2.0 Capabilities</remarks>
    public class FeatureType
    {
        /// <summary>
        /// Gets or sets xmlns
        /// </summary>
        [XmlNamespaceDeclarations]
        public XmlSerializerNamespaces xmlns { get; set; }

        /// <summary>
        /// Gets or sets Name, which is the key view in WFS service requests
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets Title for display in user interface lists
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets Abstract - long description (not used)
        /// </summary>
        public string Abstract {get;set;}

        /// <summary>
        /// Gets or sets Keywords - search strings (not used)
        /// </summary>
        [XmlArray(Namespace=Namespaces.Ows), XmlArrayItem("Keyword", Namespace=Namespaces.Ows)]
        public List<string> Keywords { get; set; }

        /// <summary>
        /// Gets or sets DefaultCRS - spatial reference system assumed if none is specified
        /// </summary>
        public string DefaultCRS { get; set; }

        /// <summary>
        /// Gets or set the list of supported coordinate reference systems -- 
        /// in addition to the DefaultCRS
        /// </summary>
        [XmlElement("OtherCRS")]
        public List<string> OtherCRS { get; set; }

        /// <summary>
        /// Gets or sets WGS84BoundingBox
        /// </summary>
        [XmlElement("WGS84BoundingBox", Namespace=Namespaces.Ows)]
        public List<WGS84BoundingBox> WGS84BoundingBox {get;set;}
    }

}
