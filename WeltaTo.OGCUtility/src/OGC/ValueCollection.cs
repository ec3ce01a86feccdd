using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml.Linq;

namespace WeltaTo.OGCUtility.OGC
{
    /// <summary>
    /// WFS 2.0 Response to a GetPropertyValue request
    /// </summary>
    /// <remarks>Contains the value of the requested property on one or more features</remarks>
    [XmlRoot(ElementName="ValueCollection", Namespace=Namespaces.Wfs)]
    public class ValueCollection
    {
        /// <summary>
        /// Gets or sets the Members
        /// </summary>
        [XmlAnyElement("member")]
        public XElement[] Members;
    }
}
