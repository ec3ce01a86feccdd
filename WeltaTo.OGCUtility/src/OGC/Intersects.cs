using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace WeltaTo.OGCUtility.OGC
{
    /// <summary>
    /// WFS 2.0 fes:Intersects filter construct
    /// </summary>
    /// <remarks>See specified filter constructs in WFS 2.0</remarks>
    [XmlRoot(Namespace=Namespaces.Fes)]
    public class Intersects : FilterClause
    {
        /// <summary>
        /// Gets or sets ValueReference
        /// </summary>
        [XmlElement(Namespace=Namespaces.Fes)]
        public string ValueReference {get;set;}

        /// <summary>
        /// Gets or sets Envelope
        /// </summary>
        [XmlElement(Namespace=Namespaces.Gml)]
        public Envelope Envelope {get;set;}
    }
}
