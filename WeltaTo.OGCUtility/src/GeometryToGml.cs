/*
 * Writes ArcObjects polygons out as GML Polygon or MultiSurface elements, which is the form
 * GML.GmlToGeometry reads back. Convert accepts only polygons and hands them to PolygonToGml.
 * PolygonToGml asks PolygonToGmlPolygons for one Polygon element per exterior ring, each carrying
 * that ring's holes, and wraps them in a MultiSurface only when there is more than one.
 * Coordinates come from PointCollectionToPosList in Y X order, the order ParsePosListString
 * expects. All element and attribute names come from the XName fields on GML.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

using ESRI.ArcGIS.Geometry;
using System.Xml.Linq;

namespace WeltaTo.OGCUtility
{
    public class GeometryToGml
    {
        /// <summary>
        /// Convert an ESRI geometry to GML
        /// </summary>
        public static XElement Convert(IGeometry geometry)
        {
            IPolygon poly = geometry as IPolygon;
            if (poly != null)
                return PolygonToGml(poly);
            else
                throw new Exception("Geometry is unsupported type:  " + geometry.GeometryType);
        }

        /// <summary>
        /// Convert an ESRI polygon to GML
        /// </summary>
        public static XElement PolygonToGml(IPolygon polygon)
        {
            List<XElement> polygons = PolygonToGmlPolygons(polygon);

            // One exterior ring yields a bare Polygon. A polygon with no exterior rings falls
            // through and produces an empty MultiSurface that holds only its srsDimension
            // attribute.
            if (polygons.Count == 1)
                return polygons[0];

            XElement multiSurface = new XElement(GML.MultiSurfaceElement, new XAttribute(GML.SrsDimension, 2));
            foreach (XElement polygonGml in polygons)
                multiSurface.Add(new XElement(GML.SurfaceMemberElement, polygonGml));

            return multiSurface;
        }

        /// <summary>
        /// After one polygon Boolean operation, the geometry may appear as a polygon to the
        /// polygon interface, but actually be composed of two or more polygons.  "geometry bags"
        /// are embedded within the polygon to identify the _actual_ exterior and interior rings
        /// for the distinct polygons that comprise the geometry.
        /// 
        /// If we encounter this situation, we need to convert the answer into a multi-surface,
        /// which is GML speak for multi-polygon.
        /// </summary>
        public static List<XElement> PolygonToGmlPolygons(IPolygon polygon)
        {
            List<XElement> polygons = new List<XElement>();

            // This object contains a list of exterior polygon rings
            IPolygon4 poly4 = (IPolygon4)polygon;
            IGeometryBag exteriorBag = poly4.ExteriorRingBag;
            IGeometryCollection exteriorCollection = exteriorBag as IGeometryCollection;

            // Each ring may have zero or more interior rings.  The i'th interior ring contained
            // in the interiorbag item corresponds to the i'th exterior ring.
            for (int ii = 0; ii < exteriorCollection.GeometryCount; ii++)
            {
                IGeometry ring = exteriorCollection.get_Geometry(ii);
                IPointCollection pointColl = ring as IPointCollection;
                // srsDimension is fixed at 2 and no srsName is written. Any Z values are therefore
                // dropped, and reading this back through GML leaves the spatial reference unset.
                XElement polygonGml = new XElement(GML.PolygonElement, new XAttribute(GML.SrsDimension, 2),
                    new XElement(GML.ExteriorElement, 
                        new XElement(GML.LinearRingElement, PointCollectionToPosList(pointColl))));

                // extract the interior rings for this rings
                IGeometryBag interiorBag = poly4.get_InteriorRingBag(ring as IRing);

                IGeometryCollection interiorCollection = interiorBag as IGeometryCollection;
                if (interiorCollection.GeometryCount > 0)
                {
                    // Insert the corresponding interior ring
                    for (int jj = 0; jj < interiorCollection.GeometryCount; jj++)
                    {
                        IGeometry interiorRing = interiorCollection.get_Geometry(jj);
                        IPointCollection interiorPointColl = interiorRing as IPointCollection;
                        polygonGml.Add(
                            new XElement(GML.InteriorElement,
                                new XElement(GML.LinearRingElement, PointCollectionToPosList(interiorPointColl))));
                    }
                }

                polygons.Add(polygonGml) ;
            }

            return polygons;
        }

        public static XElement PointCollectionToPosList(IPointCollection pointColl)
        {
            StringBuilder posBuilder = new StringBuilder();
            for (int ii = 0; ii < pointColl.PointCount; ii++)
            {
                IPoint point = pointColl.get_Point(ii);
                if (ii > 0)
                    posBuilder.Append(" ");
                // Y is written before X, so a point at X -89.65459, Y 41.46797 becomes "41.46797
                // -89.65459". The "R" round-trip format keeps enough digits for each value to
                // parse back to the same double.
                posBuilder.Append(String.Format(CultureInfo.InvariantCulture, "{0:R} {1:R}", point.Y, point.X));
            }

            return new XElement(GML.PosListElement, posBuilder.ToString());
        }
    }
}
