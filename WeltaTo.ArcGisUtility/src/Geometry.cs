/*
 * Writes a polygon as readable text and tests whether a geometry is made only of straight line
 * segments. DumpPolygon walks each exterior ring and writes its vertices, formatted by
 * PointToString. Under each exterior ring it writes that ring's interior rings, indented.
 * GeometryHasAllLineSegments enumerates segments across all parts and stops at the first one that
 * is not a line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ESRI.ArcGIS.Geometry;

namespace WeltaTo.ArcGisUtility
{
    public static class Geometry
    {
        /// <summary>
        /// The output gives the exterior ring count, then each exterior ring's points followed by
        /// its interior rings; the interior block is left out when a ring has no holes.
        /// </summary>
        public static void DumpPolygon(IPolygon polygon, TextWriter writer)
        {
            var polygon4 = (IPolygon4)polygon;
            var exterior = polygon4.ExteriorRingBag;
            var exteriorBag = (IGeometryCollection)exterior;
            writer.WriteLine("Exterior rings:  " + exteriorBag.GeometryCount);
            for (int ringOrdinal = 0; ringOrdinal < exteriorBag.GeometryCount; ringOrdinal++)
            {
                IGeometry geometry = exteriorBag.Geometry[ringOrdinal];
                IPointCollection pointCollection = (IPointCollection)geometry;
                var points = new List<string>();
                for (int pointOrdinal = 0; pointOrdinal < pointCollection.PointCount; pointOrdinal++)
                {
                    points.Add(PointToString(pointCollection.get_Point(pointOrdinal)));
                }
                writer.WriteLine("Exterior ring " + ringOrdinal + ":  " + string.Join(",", points));
                // Interior rings are fetched from the bag for this exterior ring, so each hole is
                // listed under the ring it belongs to.
                var interior = polygon4.get_InteriorRingBag((IRing)geometry);
                var interiorRingCollection = (IGeometryCollection)interior;
                if (interiorRingCollection.GeometryCount > 0)
                {
                    writer.WriteLine("    Interior rings:  " + interiorRingCollection.GeometryCount);
                    for (int interiorOrdinal = 0; interiorOrdinal < interiorRingCollection.GeometryCount; interiorOrdinal++)
                    {
                        var interiorGeometry = interiorRingCollection.Geometry[interiorOrdinal];
                        IPointCollection interiorPointCollection = (IPointCollection)interiorGeometry;
                        // The exterior ring's list is reused here, so it is cleared before each
                        // interior ring to keep earlier points out of the line.
                        points.Clear();
                        for (int interiorPointOrdinal = 0; interiorPointOrdinal < interiorPointCollection.PointCount; interiorPointOrdinal++)
                        {
                            points.Add(PointToString(interiorPointCollection.get_Point(interiorPointOrdinal)));
                        }
                        writer.WriteLine("    Interior ring " + interiorOrdinal + ":  " + string.Join(",", points));
                    }
                }
            }
        }

        /// <summary>
        /// Returns false for geometries without segments, such as points. Returns true for a
        /// segment collection with no segments, because the first Next call then yields null.
        /// </summary>
        public static bool GeometryHasAllLineSegments(IGeometry geometry)
        {
            if (geometry is ISegmentCollection)
            {
                var segmentCollection = (ISegmentCollection)geometry;
                var enumSegment = segmentCollection.EnumSegments;
                enumSegment.Reset();
                ISegment segment = null;
                Int32 partIndex = 0;
                Int32 segmentIndex = 0;
                while (true)
                {
                    // A null segment ends the enumeration across all parts; partIndex and
                    // segmentIndex are filled in but not read.
                    enumSegment.Next(out segment, ref partIndex, ref segmentIndex);
                    if (segment != null)
                    {
                        if (segment.GeometryType != esriGeometryType.esriGeometryLine)
                        {
                            return false;
                        }
                        continue;
                    }
                    break;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Puts a single space between X and Y, e.g. (1.5, 2) gives "1.5 2"; the decimal separator
        /// follows the current culture.
        /// </summary>
        public static string PointToString(IPoint point)
        {
            return point.X + " " + point.Y;
        }
    }
}
