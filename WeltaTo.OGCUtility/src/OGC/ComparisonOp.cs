/*
 * Base for comparison filter clauses; carries the matchCase attribute, written in the filter
 * namespace.
 */
using System.Xml.Serialization;

namespace WeltaTo.OGCUtility.OGC
{
		public abstract class ComparisonOp : FilterClause
    {
				[XmlAttribute(AttributeName = "matchCase", Namespace = "http://www.opengis.net/fes/2.0")]
				public bool MatchCase { get; set; }
    }
}
