using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace WeltaTo.OGCUtility.OGC
{
    /// <summary>
    /// Identifies the HTTP endpoint for a supported WFS operation
    /// </summary>
    public class Operation
    {
        /// <summary>
        /// Gets or sets Name of operation to perform (such as GetMap)
        /// </summary>
        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets list of DCPs that can be used to reach the web service
        /// </summary>
        [XmlElement("DCP")]
        public List<DCP> DCP { get; set; }

        /// <summary>
        /// Gets or sets the parameters for the service request
        /// </summary>
        [XmlElement("Parameter")]
        public List<Parameter> Parameters { get; set; }
    }
}
