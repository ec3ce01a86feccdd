using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace WeltaTo.OGCUtility.OGC
{
    /// <summary>
    /// Parameter for a service operation.
    /// </summary>
    public class Parameter
    {
        /// <summary>
        /// Gets or sets Name
        /// </summary>
        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets Values
        /// </summary>
        [XmlElement("Value")]
        public List<string> Values { get; set; }
    }
}
