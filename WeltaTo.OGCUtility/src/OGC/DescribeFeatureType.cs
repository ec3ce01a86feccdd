using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace WeltaTo.OGCUtility.OGC
{
    /// <summary>
    /// Represents the DescribeFeatureType request.
    /// </summary>
    [XmlRoot(ElementName="DescribeFeatureType", Namespace=Namespaces.Wfs)]
    public class DescribeFeatureType
    {
        /// <summary>
        /// Gets or sets TypeName
        /// </summary>
        [XmlElement("TypeName")]
        public List<string> TypeNames;
    }
}
