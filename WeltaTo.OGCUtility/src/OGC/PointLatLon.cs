using System;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace WeltaTo.OGCUtility.OGC
{
    /// <summary>
    /// Geographical point (latitude and longitude in EPSG 4326 decimal degrees)
    /// </summary>
    public class PointLatLon : IXmlSerializable
    {
        /// <summary>
        /// Gets or sets Lat
        /// </summary>
        public double Lat { get; set; }

        /// <summary>
        /// Gets or sets Lon
        /// </summary>
        public double Lon {get;set;}

        /// <summary>
        /// gets schema
        /// </summary>
        /// <returns>null</returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Read from XML
        /// </summary>
        /// <param name="reader">xml</param>
        public void ReadXml(XmlReader reader)
        {
            reader.ReadStartElement();
            string s = reader.ReadContentAsString();
            string[] values = s.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            double lat, lon;
            if ((values.Length != 2) || !double.TryParse(values[0], NumberStyles.Float, CultureInfo.InvariantCulture, out lat) || !double.TryParse(values[1], NumberStyles.Float, CultureInfo.InvariantCulture, out lon))
                throw new Exception("Expected lat lon separated by space.  Received \""+s+"\"");
            Lat = lat;
            Lon = lon;
            reader.ReadEndElement();
        }

        /// <summary>
        /// Write to Xml
        /// </summary>
        /// <param name="writer">to write to</param>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteString(String.Format(CultureInfo.InvariantCulture, "{0:R} {1:R}", this.Lat, this.Lon));
        }
    }
}
