using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace WeltaTo.OGCUtility.OGC
{
    /// <summary>
    /// Url to service metadata
    /// </summary>
    public class ServiceMetadataURL
    {
        /// <summary>
        /// Gets or sets href
        /// </summary>
        [XmlAttribute(Namespace=Namespaces.Xlink)]
        public string href { get; set; }

    }
}
