/*
 * Holds the permitted values read from each repeated Value element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace WeltaTo.OGCUtility.OGC
{
    public class AllowedValues
    {
        [XmlElement("Value")]
        public List<string> Values { get; set; }
    }
}
