using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace WeltaTo.OGCUtility.OGC
{
    /// <summary>
    /// Feature id portion of a WFS 2.0 transaction response
    /// </summary>
    public class Feature
    {
        /// <summary>
        /// Gets or sets ResourceId
        /// </summary>
        [XmlElement(Namespace=Namespaces.Fes)]
        public ResourceId ResourceId { get; set; }

        /// <summary>
        /// Gets or sets Handle - identifies a feature in the request when it is returned in the response
        /// </summary>
        [XmlAttribute("handle")]
        public string Handle { get; set; }
    }
}
