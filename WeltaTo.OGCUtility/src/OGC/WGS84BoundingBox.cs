/*
 * Keeps bounding box corners as the raw XML strings, without parsing coordinates.
 */
using System.Xml.Serialization;

namespace WeltaTo.OGCUtility.OGC
{
    public class WGS84BoundingBox
    {
        public string LowerCorner { get; set; }
        public string UpperCorner { get; set; }
    }
}
