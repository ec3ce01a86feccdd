/*
 * Maps an OWS Constraint element: its name attribute plus the optional AllowedValues list beneath
 * it.
 */
using System.Xml.Serialization;

namespace WeltaTo.OGCUtility.OGC
{
    [XmlRoot(ElementName = "Constraint", Namespace = "http://www.opengis.net/ows/1.1")]
    public class Constraint
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        public AllowedValues AllowedValues { get; set; }
    }
}
