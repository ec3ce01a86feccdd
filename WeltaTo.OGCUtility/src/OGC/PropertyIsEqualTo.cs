using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace WeltaTo.OGCUtility.OGC
{
    /// <summary>
    /// Specifies a filter that criteria is based on a property being 
    /// equal to a certain value
    /// </summary>
    /// <remarks>See specified filter constructs in WFS 2.0</remarks>
    [XmlRoot(Namespace=Namespaces.Fes)]
    public class PropertyIsEqualTo : ComparisonOp
    {
        /// <summary>
        /// Gets or sets ValueReference, which contains the name of a feature attribute
        /// to check for a given value
        /// </summary>
        [XmlElement(Namespace=Namespaces.Fes)]
        public string ValueReference { get; set; }

        /// <summary>
        /// Gets or sets Literal, which contains the value that the feature attribute must equal to 
        /// match this filter
        /// </summary>
        [XmlElement(Namespace=Namespaces.Fes)]
        public string Literal { get; set; }
    }
}
