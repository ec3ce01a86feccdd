/*
 * Reads GML Polygon and MultiSurface elements into a single ArcObjects polygon, and defines the
 * element and attribute names that GeometryToGml also writes with. GmlToGeometry chooses the path
 * by the root element's name. A MultiSurface passes each Polygon found under its surfaceMember
 * children to PolygonToGeometry, so all parts end up as rings of one polygon object.
 * PolygonToGeometry applies any srsName, then adds rings through ProcessPolygonRing, which parses
 * each posList with ParsePosListString and appends the ring to the shared collection.
 * ConvertPolygonToMultiSurface works on XML only.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.esriSystem;
using System.Xml.Linq;

using log4net;


namespace WeltaTo.OGCUtility
{
    /// <summary>
    /// Convert OGC GML elements to ArcGIS geometries
    /// </summary>
    public class GML
    {
        // Element names in the GML namespace
        public static readonly XName MultiSurfaceElement        = OGC.Namespaces.GmlNs + "MultiSurface";
        public static readonly XName SurfaceMemberElement       = OGC.Namespaces.GmlNs + "surfaceMember";
        public static readonly XName PolygonElement             = OGC.Namespaces.GmlNs + "Polygon";
        public static readonly XName ExteriorElement            = OGC.Namespaces.GmlNs + "exterior";
        public static readonly XName InteriorElement            = OGC.Namespaces.GmlNs + "interior";
        public static readonly XName LinearRingElement          = OGC.Namespaces.GmlNs + "LinearRing";
        public static readonly XName PosListElement             = OGC.Namespaces.GmlNs + "posList";

        /// <summary>
        /// Unlike the element names above, the attribute names carry no namespace, so they match
        /// unprefixed srsDimension and srsName attributes.
        /// </summary>
        public static readonly XName SrsDimension = "srsDimension";
        public static readonly XName SrsName = "srsName";


        /// <summary>
        /// Convert a GML MultiSurface or Polygon element into an ESRI geometry.
        /// </summary>
        public IGeometry GmlToGeometry(XElement top)
        {
            IGeometryCollection geom;
            if (top.Name == MultiSurfaceElement)
            {
                // Both branches build into a fresh PolygonClass through its IGeometryCollection
                // interface, and rings are appended to it in the order they are read.
                geom = new PolygonClass();
                MultiSurfaceToGeometry(top, geom);
            }
            else if (top.Name == PolygonElement)
            {
                geom = new PolygonClass();
                PolygonToGeometry(top, geom);
            }
            else
                throw new Exception("Conversion of GML element not supported:  " + top.Name);

            return geom as IGeometry;
        }

       public void MultiSurfaceToGeometry(XElement multiSurface, IGeometryCollection geom)
        {
            // The MultiSurface's srsName is applied first. A member Polygon with its own srsName
            // then replaces it on the same geometry, so the last one read wins.
            SetSpatialRefBySrsName(multiSurface, geom);
            foreach (XElement surfaceMember in multiSurface.Elements(SurfaceMemberElement))
            {
                // Only Polygon children of surfaceMember are read. Any other element inside a
                // member is skipped without error.
                foreach (XElement polygon in surfaceMember.Elements(PolygonElement))
                    PolygonToGeometry(polygon, geom);
            }
        }

        public void PolygonToGeometry(XElement polygon, IGeometryCollection geom)
        {
            SetSpatialRefBySrsName(polygon, geom);

            // All exterior rings of a polygon are added before any of its interior rings, however
            // they are interleaved in the XML.
            foreach (XElement ext in polygon.Elements(ExteriorElement))
                ProcessPolygonRing(geom, ext);

            foreach (XElement inte in polygon.Elements(InteriorElement))
                ProcessPolygonRing(geom, inte);
        }

        private void ProcessPolygonRing(IGeometryCollection geom, XElement extOrInt)
        {
            // Passing Type.Missing as both the before and after arguments of AddGeometry puts each
            // ring at the end of the collection.
            object missingType = Type.Missing;

            foreach (XElement ring in extOrInt.Elements(LinearRingElement))
            {
                // Only the first posList child of the ring is used.
                XElement posList = ring.Element(PosListElement);
                if (posList == null)
                    throw new Exception("Found linearRing element without posList child element");

                // srsDimension is taken from the nearest of the posList, the LinearRing and the
                // elements around it (GeometryToGml puts it on Polygon or MultiSurface). An absent
                // or non-integer value means 2, while an integer below 2, such as "1", makes
                // ParsePosListString throw ArgumentOutOfRangeException.
                int dimension = 2;
                XAttribute dimensionAttr = posList.AncestorsAndSelf().Attributes(SrsDimension).FirstOrDefault();
                if (dimensionAttr != null)
                {
                    if (!int.TryParse(dimensionAttr.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out dimension))
                        dimension = 2; // on error we just stick with 2
                }

                WKSPoint[] points = ParsePosListString(posList.Value, dimension);

                // Each LinearRing becomes its own RingClass, filled in one call through
                // IGeometryBridge2.SetWKSPoints and then added to the shared collection.
                ISegmentCollection segColl = new RingClass();
                IGeometryBridge2 geoBridge = new GeometryEnvironmentClass();
                geoBridge.SetWKSPoints(segColl as IPointCollection4, ref points);
                geom.AddGeometry(segColl as IGeometry, ref missingType, ref missingType);
            }
        }

        /// <summary>
        /// Convert a utf-8 string List of white space delimited values to Wkspoint array.  GML posList elements
        /// hold a list of points comprising a ring.  All values in the list are doubles, with in each coordinate
        /// pair being interpreted as Latitude, Longitude (a.k.a. y,x).
        /// 
        /// Example:
        /// 
        ///     "41.46797 -89.65459  41.46856 -89.65323  41.46598 -89.65195  41.46538 -89.65318  41.46797 -89.65459"
        /// 
        /// The srsDimension attribute of the posList, linearRing or polygon specifies how many values in the list correspond to one
        /// coordinate pair.  For example, a third value that is always zero would likely indicate a srsDimension
        /// value of 3 which corresponds to a z value in WGS84.
        /// </summary>
        public WKSPoint[] ParsePosListString(string posList, int dimension = 2)
        {
            if (posList == null)
                throw new ArgumentNullException("posList");

            if (dimension < 2)
                throw new ArgumentOutOfRangeException("dimension", "dimension must be an integer >= 2");

            // Split the string on white space (spaces, tabs and line breaks)
            string[] tokens = posList.Split((Char[])null, StringSplitOptions.RemoveEmptyEntries);

            // Catch the case where the string is empty
            if (tokens.Length == 1 && tokens[0] == "")
                return new WKSPoint[0];

            // The number of tokens should be evenly divisible by the dimension
            if (tokens.Length % dimension != 0)
                throw new Exception(String.Format("posList has {0} tokens which is not evenly divisible by the dimension {1}", tokens.Length, dimension));

            // Empty or all-white-space input gives no tokens, so zero points and an empty array.
            int numPoints = tokens.Length / dimension;
            WKSPoint[] points = new WKSPoint[numPoints];

            // parse ordinates
            for (int index = 0; index < numPoints; index++)
            {
                // With dimension 3 and "41.4 -89.6 0 41.5 -89.7 0", the point at index 1 has
                // baseIdx 3, so it reads Y 41.5 and X -89.7. The third value in each group is
                // skipped.
                int baseIdx = index  * dimension;

                points[index] = new WKSPoint();
                // The first value of each group goes to Y and the second to X, matching the Y X
                // order that GeometryToGml writes.
                points[index].Y = ParsePosListValue(tokens, baseIdx + 0);
                points[index].X = ParsePosListValue(tokens, baseIdx + 1);
            }

            return points;
        }

        /// <summary>
        /// Convert a polygon element to a multi surface element.  This is convenient when our
        /// geometry starts out as polygon, but after operations that may have change it into a
        /// multi-polygon geometry.
        /// </summary>
        public static XElement ConvertPolygonToMultiSurface(XElement polygon)
        {
            // The namespace is spelled out here rather than taken from the Name fields. A Polygon
            // in any other namespace, or an element that is already a MultiSurface, is returned
            // unchanged.
            XNamespace gml = "http://www.opengis.net/gml/3.2";

            if (polygon.Name == gml + "Polygon")
            {
                // If the polygon already has a parent, LINQ to XML adds a copy and leaves the
                // original in place. The wrapper gets no srsDimension or srsName attribute.
                return new XElement(gml + "MultiSurface", new XElement(gml + "surfaceMember", polygon));
            }

            return polygon;
        }

        /// <summary>
        /// Eg: srsName="http://www.opengis.net/def/crs/epsg/0/4326"
        /// </summary>
        private void SetSpatialRefBySrsName(XElement element, IGeometryCollection geom)
        {
            XAttribute srsName = element.Attribute(SrsName);
            if (srsName != null)
            {
                int epsg = 0;
                // Nothing happens unless srsName is present and OGC.URN.ExtractEpsg returns true,
                // and epsg then holds the code it reports.
                if (OGC.URN.ExtractEpsg(srsName.Value, ref epsg))
                {
                    // The spatial reference factory is created on every call that has a
                    // recognised code.
                    ISpatialReferenceFactory2 sref = Activator.CreateInstance(typeof(SpatialReferenceEnvironmentClass)) as ISpatialReferenceFactory2;
                    // Any exception from the cast, the factory call or the assignment is
                    // discarded. A code the factory rejects therefore leaves the geometry's
                    // spatial reference as it was.
                    try
                    {
                        IGeometry geometry = (IGeometry)geom;
                        geometry.SpatialReference = sref.CreateSpatialReference(epsg);
                    }
                    catch (Exception)
                    {
                        // do nothing
                    }
                }
            }
        }

        /// <summary>
        /// Parse a posList double value
        /// </summary>
        private static double ParsePosListValue(string[] tokens, int index)
        {
            double value;
            // The reported index is the token position in the whole list, not the point number.
            // For dimension 2, index 5 is the X of the third point.
            if (!double.TryParse(tokens[index], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                throw new Exception("Invalid value \"" + tokens[index] + "\" in posList at index " + index);
            }

            return value;
        }
    }
}
