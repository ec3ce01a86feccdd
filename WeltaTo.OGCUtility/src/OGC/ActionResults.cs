/*
 * Deserializes repeated Feature XML elements into a list of Feature objects.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace WeltaTo.OGCUtility.OGC
{
    public class ActionResults
    {
        [XmlElement("Feature")]
        public List<Feature> Features { get; set; }
    }
}
