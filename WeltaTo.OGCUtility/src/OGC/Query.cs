using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace WeltaTo.OGCUtility.OGC
{
    /// <summary>
    /// WFS 2.0 Query section of a GetFeature Request
    /// </summary>
    public class Query
    {
        /// <summary>
        /// Gets or sets TypeNames that specify the feature types requested
        /// </summary>
        [XmlAttribute(AttributeName = "typeNames")]
        public string TypeNames { get; set; }

        /// <summary>
        /// Gets or sets SrsName - text identifying the map projection for resulting spatial data.
        /// Common values are in EPSG: - the European Petroleum Survey Group
        /// defines many map projections. "EPSG:4326" is Lat/Lon and is the most commonly used value.
        /// "EPSG:3857" is psuedo mercator which is used by Google Maps.  
        /// EPSG also prefixes numbers with "urn:ogc:def:crs:EPSG::" so "EPSG:4326" might be specified
        /// as "urn:ogc:def:crs:EPSG::4326"
        /// </summary>
        [XmlAttribute(AttributeName = "srsName")]
        public string SrsName { get; set; }

        /// <summary>
        /// Gets or sets Filter, which restricts the features returned to a given set of 
        /// criteria
        /// </summary>
        [XmlElement(Namespace = Namespaces.Fes)]
        public Filter Filter { get; set; }
    }
}
