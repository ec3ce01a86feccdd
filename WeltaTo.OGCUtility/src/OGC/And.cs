/*
 * Represents a filter conjunction whose child clauses are serialized one element per clause, with
 * the element name chosen by each child's type.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace WeltaTo.OGCUtility.OGC
{
    [XmlRoot(Namespace = "http://www.opengis.net/fes/2.0")]
    public class And : FilterClause
    {
        [XmlElement(typeof(And))]
        [XmlElement(Namespace = "http://www.opengis.net/fes/2.0")]
			[XmlElement(typeof(PropertyIsEqualTo))]
			[XmlElement(typeof(Intersects))]
        public List<FilterClause> FilterClauses { get; set; }
    }
}
