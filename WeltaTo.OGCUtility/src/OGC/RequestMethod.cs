using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace WeltaTo.OGCUtility.OGC
{
    /// <summary>
    /// Identifies a  URL to use to access a web service
    /// </summary>
    public class RequestMethod
    {
        /// <summary>
        /// Gets or sets href - specifies the http URL of the web service
        /// </summary>
        [XmlAttribute(Namespace=Namespaces.Xlink)]
        public string href { get; set; }

        /// <summary>
        /// Gets or sets the Constraint  (not supported)
        /// </summary>
        public Constraint Constraint { get; set; }

    }
}
