using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace WeltaTo.OGCUtility.OGC
{
    /// <summary>
    /// URL to find more information about the service provider
    /// </summary>
    public class ProviderSite
    {
        /// <summary>
        /// Gets or sets href
        /// </summary>
        [XmlAttribute(Namespace=Namespaces.Xlink)]
        public string href { get; set; }
    }
}
