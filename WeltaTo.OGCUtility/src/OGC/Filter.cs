using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace WeltaTo.OGCUtility.OGC
{
    // These are variations of a WFS 2.0 filter.  

    /// <summary>
    /// Disjunction of filter criteria
    /// </summary>
    /// <remarks>
    /// from filter-fes_and.xml
    /// <wfs:Query typeNames="app:Landsat8" srsName="http://www.opengis.net/def/crs/EPSG/0/4326">
    ///    <fes:Filter>
    ///    <fes:And>
    ///        <fes:PropertyIsBetween>
    ///        <fes:ValueReference>app:mission_time</fes:ValueReference>
    ///        <fes:LowerBoundary><fes:Literal>2012-08-01T00:00:00.000Z</fes:Literal></fes:LowerBoundary>
    ///        <fes:UpperBoundary><fes:Literal>2012-08-31T00:00:00.000Z</fes:Literal></fes:UpperBoundary>
    ///        </fes:PropertyIsBetween>
    ///        <fes:PropertyIsEqualTo>
    ///        <fes:ValueReference>app:scene_id</fes:ValueReference>
    ///        <fes:Literal>LC81220392013208LGN00</fes:Literal>
    ///        </fes:PropertyIsEqualTo>    
    ///    </fes:And>
    ///    </fes:Filter>
    /// </wfs:Query></remarks>
    [XmlRoot(Namespace=Namespaces.Fes)]
    public class Filter
    {
        /// <summary>
        /// Gets or sets FilterClause
        /// </summary>
        [XmlElement(typeof(And))]
        [XmlElement(typeof(Intersects))]
        [XmlElement(Namespace = Namespaces.Fes)]
        [XmlElement(typeof(PropertyIsEqualTo))]
        public FilterClause FilterClause { get; set; }
    }
}
