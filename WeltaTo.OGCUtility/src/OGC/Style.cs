using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace WeltaTo.OGCUtility.OGC
{
    /// <summary>
    /// A style for a layer
    /// </summary>
    public class Style
    {
        /// <summary>
        /// Gets or sets IsDefault - indicates if this is the default style in the tile service request
        /// </summary>
        [XmlAttribute("isDefault")]
        public bool IsDefault {get;set;}

        /// <summary>
        /// Gets or sets Identifier for this style (value to use in WTMS requests)
        /// </summary>
        [XmlElement(Namespace=Namespaces.Ows)]
        public string Identifier { get; set; }
    }
}
