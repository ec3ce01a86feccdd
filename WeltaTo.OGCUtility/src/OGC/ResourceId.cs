using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace WeltaTo.OGCUtility.OGC
{
    /// <summary>
    /// Resource Id of a feature in a WFS transaction
    /// </summary>
    public class ResourceId
    {
        /// <summary>
        /// Gets or sets rid of the feature - returned from a Transaction request
        /// </summary>
        [XmlAttribute]
        public string rid { get; set; }
    }
}
