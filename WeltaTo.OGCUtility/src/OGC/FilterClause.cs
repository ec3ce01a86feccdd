/*
 * Abstract base for filter expression nodes, rooted in the filter 2.0 namespace.
 */
using System.Xml.Serialization;

namespace WeltaTo.OGCUtility.OGC
{
    [XmlRoot(Namespace = "http://www.opengis.net/fes/2.0")]
    public abstract class FilterClause
    {
    }
}
