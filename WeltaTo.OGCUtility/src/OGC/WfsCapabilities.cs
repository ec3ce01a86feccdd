using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace WeltaTo.OGCUtility.OGC
{
    /// <summary>
    /// Represents WFS 2.0 Capabilities document
    /// </summary>
    [XmlRoot(ElementName="WFS_Capabilities", Namespace=Namespaces.Wfs)]
    public class WfsCapabilities : Capabilities
    {
        /// <summary>
        /// Gets or sets FeatureTypeList
        /// </summary>
        [XmlElement]
        public FeatureTypeList FeatureTypeList { get; set; }
    }

}
