using System;
using System.Globalization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace WeltaTo.OGCUtility.OGC
{
    /// <summary>
    /// Lat Long bounding box
    /// </summary>
    public class Envelope
    {
        /// <summary>
        /// Initializes a new instance of the Envelope class.
        /// </summary>
        public Envelope()
        {
        }

        /// <summary>
        /// Initializes a new instance of the Envelope class from the give coordinates
        /// </summary>
        /// <param name="minLon">The minimum longitude, left edge this envelope</param>
        /// <param name="maxLon">The maximum longitude, right edge of this envelope</param>
        /// <param name="minLat">The minimum latitude, bottom edge of this envelope</param>
        /// <param name="maxLat">The maximum latitude, top edge of this envelope</param>
        public Envelope(double minLon, double maxLon, double minLat, double maxLat)
        {
            if (minLon > maxLon)
                throw new ArgumentException("Must have minLon <= maxLon.  minLon=" + minLon + " maxLon=" + maxLon);
            if (minLat > maxLat)
                throw new ArgumentException("Must have minLat <= maxLat.  minLat=" + minLat + " maxLat=" + maxLat);
            this.LowerCorner = String.Format(CultureInfo.InvariantCulture, "{0:R} {1:R}", minLat, minLon);
            this.UpperCorner = String.Format(CultureInfo.InvariantCulture, "{0:R} {1:R}", maxLat, maxLon);
        }

        /// <summary>
        /// Gets or sets srsName (spatial reference system name).  In WFS queries, this is ordinarily "http://www.opengis.net/def/crs/EPSG/0/4326"
        /// </summary>
        [XmlAttribute(AttributeName = "srsName")]
        public string SrsName { get; set; }

        /// <summary>
        /// Gets or sets the lower corner of the envelope.  The lower corner is the corner with lesser coordinates.
        /// </summary>
        [XmlElement(ElementName = "lowerCorner", Namespace=Namespaces.Gml)]
        public string LowerCorner { get; set; }

        /// <summary>
        /// Gets or sets the upper corner of the envelope. The upper corner is the corner with greater coordinates
        /// </summary>
        [XmlElement(ElementName = "upperCorner", Namespace=Namespaces.Gml)]
        public string UpperCorner { get; set; }
    }
}
