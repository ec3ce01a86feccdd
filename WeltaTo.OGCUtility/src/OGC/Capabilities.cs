/*
 * Models the shared root of a service capabilities document. It holds version and updateSequence
 * attributes, then identification, provider and operations sections, all read from the OWS 1.1
 * namespace.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace WeltaTo.OGCUtility.OGC
{
    public class Capabilities
    {
        [XmlAttribute(AttributeName = "version")]
        public string Version { get; set; }

        [XmlAttribute(AttributeName = "updateSequence")]
        public string UpdateSequence { get; set; }

        [XmlElement(Namespace = "http://www.opengis.net/ows/1.1")]
        public ServiceIdentification ServiceIdentification { get; set; }

        [XmlElement(Namespace = "http://www.opengis.net/ows/1.1")]
        public ServiceProvider ServiceProvider { get; set; }

        /// <summary>
        /// Serialized as a wrapper element whose children are the Operation entries.
        /// </summary>
        [XmlArray(Namespace = "http://www.opengis.net/ows/1.1")]
        public List<Operation> OperationsMetadata { get; set; }
    }
}
