// Stand-in for ESRI ArcObjects (ESRI.ArcGIS.Geometry classes), written for this project from its callers; not the vendor's code.
// Geometries hold coordinates; Project converts between EPSG:4326 and EPSG:3857 (Web Mercator) and otherwise only sets the spatial reference.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Geometry
{
    internal static class WebMercator
    {
        private const double R = 6378137.0;

        internal static bool Converts(int from, int to)
        {
            return (from == 4326 && to == 3857) || (from == 3857 && to == 4326);
        }

        internal static WKSPoint Convert(WKSPoint p, int to)
        {
            if (to == 3857)
                return new WKSPoint { X = R * p.X * Math.PI / 180.0, Y = R * Math.Log(Math.Tan(Math.PI / 4.0 + p.Y * Math.PI / 360.0)) };
            return new WKSPoint { X = p.X / R * 180.0 / Math.PI, Y = (2.0 * Math.Atan(Math.Exp(p.Y / R)) - Math.PI / 2.0) * 180.0 / Math.PI };
        }
    }

    /// <summary>Common part of the stand-in geometries: spatial reference, envelope, projection.</summary>
    public abstract class GeometryBase : IGeometry, IGeometry4, IClone
    {
        public ISpatialReference SpatialReference { get; set; }
        public abstract esriGeometryType GeometryType { get; }
        public abstract esriGeometryDimension Dimension { get; }
        public bool IsEmpty { get { return !Points().Any(); } }
        public bool Changed { get { return false; } }
        public abstract IClone Clone();

        /// <summary>Vertices, and vertex lists (rings, paths) of the geometry.</summary>
        internal abstract IEnumerable<List<WKSPoint>> Paths();
        internal abstract void Transform(Func<WKSPoint, WKSPoint> f);
        internal IEnumerable<WKSPoint> Points() { return Paths().SelectMany(p => p); }

        public virtual IEnvelope Envelope
        {
            get
            {
                var env = new EnvelopeClass { SpatialReference = SpatialReference };
                foreach (var p in Points()) env.Include(p.X, p.Y);
                return env;
            }
        }

        public virtual void Project(ISpatialReference newReferenceSystem)
        {
            int from = SpatialReference == null ? 0 : SpatialReference.FactoryCode;
            int to = newReferenceSystem == null ? 0 : newReferenceSystem.FactoryCode;
            if (WebMercator.Converts(from, to)) Transform(p => WebMercator.Convert(p, to));
            SpatialReference = newReferenceSystem;
        }

        /// <summary>Coordinates and spatial reference as text, to tell whether two geometries are equal.</summary>
        internal string Signature()
        {
            return GeometryType + "|" + (SpatialReference == null ? 0 : SpatialReference.FactoryCode) + "|" +
                string.Join(";", Paths().Select(p => string.Join(",", p.Select(q => q.X.ToString("R", CultureInfo.InvariantCulture) + " " + q.Y.ToString("R", CultureInfo.InvariantCulture)))));
        }

        internal static void Insert<T>(List<T> list, T item, object before, object after)
        {
            if (before is int) list.Insert((int)before, item);
            else if (after is int) list.Insert((int)after + 1, item);
            else list.Add(item);
        }

        /// <summary>Even-odd test of a point against closed vertex lists (holes count as outside).</summary>
        internal static bool AreaContains(IEnumerable<List<WKSPoint>> rings, WKSPoint p)
        {
            bool inside = false;
            foreach (var r in rings)
            {
                for (int i = 0, j = r.Count - 1; i < r.Count; j = i++)
                {
                    if ((r[i].Y > p.Y) != (r[j].Y > p.Y) &&
                        p.X < (r[j].X - r[i].X) * (p.Y - r[i].Y) / (r[j].Y - r[i].Y) + r[i].X)
                        inside = !inside;
                }
            }
            return inside;
        }

        internal static IEnumerable<KeyValuePair<WKSPoint, WKSPoint>> Segments(List<WKSPoint> path)
        {
            for (int i = 0; i + 1 < path.Count; i++) yield return new KeyValuePair<WKSPoint, WKSPoint>(path[i], path[i + 1]);
            if (path.Count > 2 && (path[0].X != path[path.Count - 1].X || path[0].Y != path[path.Count - 1].Y))
                yield return new KeyValuePair<WKSPoint, WKSPoint>(path[path.Count - 1], path[0]);
        }

        private static double Cross(WKSPoint a, WKSPoint b, WKSPoint c)
        {
            return (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);
        }

        private static bool OnSegment(WKSPoint a, WKSPoint b, WKSPoint c)
        {
            return Math.Min(a.X, b.X) <= c.X && c.X <= Math.Max(a.X, b.X) && Math.Min(a.Y, b.Y) <= c.Y && c.Y <= Math.Max(a.Y, b.Y);
        }

        internal static bool SegmentsIntersect(WKSPoint a, WKSPoint b, WKSPoint c, WKSPoint d)
        {
            double d1 = Cross(c, d, a), d2 = Cross(c, d, b), d3 = Cross(a, b, c), d4 = Cross(a, b, d);
            if (((d1 > 0 && d2 < 0) || (d1 < 0 && d2 > 0)) && ((d3 > 0 && d4 < 0) || (d3 < 0 && d4 > 0))) return true;
            return (d1 == 0 && OnSegment(c, d, a)) || (d2 == 0 && OnSegment(c, d, b)) ||
                   (d3 == 0 && OnSegment(a, b, c)) || (d4 == 0 && OnSegment(a, b, d));
        }

        /// <summary>Disjoint by envelope, then by crossing segments, then by one geometry lying inside the other.</summary>
        public bool Disjoint(IGeometry other)
        {
            IEnvelope a = Envelope, b = other.Envelope;
            if (a.IsEmpty || b.IsEmpty || a.XMax < b.XMin || b.XMax < a.XMin || a.YMax < b.YMin || b.YMax < a.YMin) return true;
            var mine = Paths().ToList();
            var theirs = ((GeometryBase)other).Paths().ToList();
            foreach (var s in mine.SelectMany(Segments))
                foreach (var t in theirs.SelectMany(Segments))
                    if (SegmentsIntersect(s.Key, s.Value, t.Key, t.Value)) return false;
            if (other.Dimension == esriGeometryDimension.esriGeometry2Dimension && mine.Any(r => r.Count > 0 && AreaContains(theirs, r[0]))) return false;
            if (Dimension == esriGeometryDimension.esriGeometry2Dimension && theirs.Any(r => r.Count > 0 && AreaContains(mine, r[0]))) return false;
            // Two point geometries have neither segments nor area, so two points at the same
            // coordinates come out disjoint here, whereas in ArcObjects equal points are not
            // disjoint.
            return true;
        }
    }

    [Guid("6C3D8A2F-4E5B-4D72-8F1C-3B9A7E82D401")]
    public class PointClass : GeometryBase, IPoint
    {
        public double X { get; set; } = double.NaN;
        public double Y { get; set; } = double.NaN;
        public void QueryCoords(out double x, out double y) { x = X; y = Y; }
        public override esriGeometryType GeometryType { get { return esriGeometryType.esriGeometryPoint; } }
        public override esriGeometryDimension Dimension { get { return esriGeometryDimension.esriGeometry0Dimension; } }
        public override IClone Clone() { return new PointClass { X = X, Y = Y, SpatialReference = SpatialReference }; }

        internal override IEnumerable<List<WKSPoint>> Paths()
        {
            if (!double.IsNaN(X)) yield return new List<WKSPoint> { new WKSPoint { X = X, Y = Y } };
        }

        internal override void Transform(Func<WKSPoint, WKSPoint> f)
        {
            var p = f(new WKSPoint { X = X, Y = Y });
            X = p.X; Y = p.Y;
        }
    }

    [Guid("6C3D8A2F-4E5B-4D72-8F1C-3B9A7E82D402")]
    public class EnvelopeClass : GeometryBase, IEnvelope
    {
        public double XMin { get; set; } = double.NaN;
        public double XMax { get; set; } = double.NaN;
        public double YMin { get; set; } = double.NaN;
        public double YMax { get; set; } = double.NaN;
        public override esriGeometryType GeometryType { get { return esriGeometryType.esriGeometryEnvelope; } }
        public override esriGeometryDimension Dimension { get { return esriGeometryDimension.esriGeometry2Dimension; } }
        public IPoint LowerLeft { get { return new PointClass { X = XMin, Y = YMin, SpatialReference = SpatialReference }; } }
        public IPoint UpperRight { get { return new PointClass { X = XMax, Y = YMax, SpatialReference = SpatialReference }; } }
        public override IEnvelope Envelope { get { return (IEnvelope)Clone(); } }
        public override IClone Clone() { return new EnvelopeClass { XMin = XMin, XMax = XMax, YMin = YMin, YMax = YMax, SpatialReference = SpatialReference }; }

        public void Expand(double dx, double dy, bool asRatio)
        {
            if (asRatio)
            {
                dx = (XMax - XMin) * (dx - 1) / 2;
                dy = (YMax - YMin) * (dy - 1) / 2;
            }
            XMin -= dx; XMax += dx; YMin -= dy; YMax += dy;
        }

        internal void Include(double x, double y)
        {
            if (double.IsNaN(XMin)) { XMin = XMax = x; YMin = YMax = y; return; }
            XMin = Math.Min(XMin, x); XMax = Math.Max(XMax, x);
            YMin = Math.Min(YMin, y); YMax = Math.Max(YMax, y);
        }

        internal override IEnumerable<List<WKSPoint>> Paths()
        {
            if (!double.IsNaN(XMin))
                yield return new List<WKSPoint> {
                    new WKSPoint { X = XMin, Y = YMin }, new WKSPoint { X = XMin, Y = YMax },
                    new WKSPoint { X = XMax, Y = YMax }, new WKSPoint { X = XMax, Y = YMin }, new WKSPoint { X = XMin, Y = YMin } };
        }

        internal override void Transform(Func<WKSPoint, WKSPoint> f)
        {
            var a = f(new WKSPoint { X = XMin, Y = YMin });
            var b = f(new WKSPoint { X = XMax, Y = YMax });
            XMin = Math.Min(a.X, b.X); XMax = Math.Max(a.X, b.X);
            YMin = Math.Min(a.Y, b.Y); YMax = Math.Max(a.Y, b.Y);
        }
    }

    internal class LineSegment : ISegment
    {
        public esriGeometryType GeometryType { get { return esriGeometryType.esriGeometryLine; } }
    }

    internal class EnumVertex : IEnumVertex
    {
        private readonly List<List<WKSPoint>> parts;
        private readonly ISpatialReference sr;
        private int part, index;

        internal EnumVertex(IEnumerable<List<WKSPoint>> parts, ISpatialReference sr) { this.parts = parts.ToList(); this.sr = sr; }

        public void Next(out IPoint outVertex, out int outPartIndex, out int vertexIndex)
        {
            while (part < parts.Count && index >= parts[part].Count) { part++; index = 0; }
            if (part >= parts.Count) { outVertex = null; outPartIndex = -1; vertexIndex = -1; return; }
            var p = parts[part][index];
            outVertex = new PointClass { X = p.X, Y = p.Y, SpatialReference = sr };
            outPartIndex = part;
            vertexIndex = index++;
        }
    }

    internal class EnumSegment : IEnumSegment
    {
        private readonly List<int[]> positions = new List<int[]>();
        private int next;

        internal EnumSegment(IEnumerable<List<WKSPoint>> parts)
        {
            int part = 0;
            foreach (var p in parts)
            {
                int count = GeometryBase.Segments(p).Count();
                for (int i = 0; i < count; i++) positions.Add(new[] { part, i });
                part++;
            }
        }

        public void Reset() { next = 0; }

        public void Next(out ISegment outSegment, ref int outPartIndex, ref int segmentIndex)
        {
            if (next >= positions.Count) { outSegment = null; return; }
            outPartIndex = positions[next][0];
            segmentIndex = positions[next][1];
            next++;
            // The segment carries only its type, with no end points or length, whereas ArcObjects
            // hands out the actual segment of the ring.
            outSegment = new LineSegment();
        }
    }

    [Guid("6C3D8A2F-4E5B-4D72-8F1C-3B9A7E82D403")]
    public class RingClass : GeometryBase, IRing, IPointCollection, IPointCollection4, ISegmentCollection
    {
        internal List<WKSPoint> Vertices = new List<WKSPoint>();

        public override esriGeometryType GeometryType { get { return esriGeometryType.esriGeometryRing; } }
        public override esriGeometryDimension Dimension { get { return esriGeometryDimension.esriGeometry1Dimension; } }
        public int PointCount { get { return Vertices.Count; } }
        public IPoint get_Point(int index) { return new PointClass { X = Vertices[index].X, Y = Vertices[index].Y, SpatialReference = SpatialReference }; }
        public IEnumVertex EnumVertices { get { return new EnumVertex(Paths(), SpatialReference); } }
        public IEnumSegment EnumSegments { get { return new EnumSegment(Paths()); } }

        public void SetRectangle(IEnvelope inEnvelope)
        {
            Vertices = ((EnvelopeClass)inEnvelope).Paths().First();
            SpatialReference = inEnvelope.SpatialReference;
        }

        public override IClone Clone() { return new RingClass { Vertices = new List<WKSPoint>(Vertices), SpatialReference = SpatialReference }; }
        internal override IEnumerable<List<WKSPoint>> Paths() { yield return Vertices; }
        internal override void Transform(Func<WKSPoint, WKSPoint> f) { Vertices = Vertices.Select(f).ToList(); }
    }

    [Guid("6C3D8A2F-4E5B-4D72-8F1C-3B9A7E82D404")]
    public class GeometryBagClass : GeometryBase, IGeometryBag, IGeometryCollection, IEnumGeometry
    {
        internal List<IGeometry> Items = new List<IGeometry>();

        public override esriGeometryType GeometryType { get { return esriGeometryType.esriGeometryBag; } }
        public override esriGeometryDimension Dimension { get { return Items.Count == 0 ? esriGeometryDimension.esriGeometry0Dimension : Items.Max(g => g.Dimension); } }
        public int GeometryCount { get { return Items.Count; } }
        public IGeometry get_Geometry(int index) { return Items[index]; }
        public void AddGeometry(IGeometry inGeometry, ref object before, ref object after) { Insert(Items, inGeometry, before, after); }

        public override void Project(ISpatialReference newReferenceSystem)
        {
            foreach (var g in Items) g.Project(newReferenceSystem);
            SpatialReference = newReferenceSystem;
        }

        public override IClone Clone() { return new GeometryBagClass { Items = Items.Select(g => (IGeometry)((IClone)g).Clone()).ToList(), SpatialReference = SpatialReference }; }
        internal override IEnumerable<List<WKSPoint>> Paths() { return Items.Cast<GeometryBase>().SelectMany(g => g.Paths()); }
        internal override void Transform(Func<WKSPoint, WKSPoint> f) { foreach (var g in Items.Cast<GeometryBase>()) g.Transform(f); }
    }

    /// <summary>
    /// Polygon made of rings. A ring lying inside an odd number of other rings is an interior ring (a hole)
    /// of the smallest exterior ring around it. Union collects the rings of both operands, leaving out parts
    /// that lie wholly inside the other operand; Simplify leaves the rings as they are.
    /// </summary>
    [Guid("6C3D8A2F-4E5B-4D72-8F1C-3B9A7E82D405")]
    public class PolygonClass : GeometryBase, IPolygon, IPolygon4, IGeometryCollection, IPointCollection, IPointCollection4,
        ISegmentCollection, ITopologicalOperator, IRelationalOperator
    {
        internal List<RingClass> Rings = new List<RingClass>();

        public override esriGeometryType GeometryType { get { return esriGeometryType.esriGeometryPolygon; } }
        public override esriGeometryDimension Dimension { get { return esriGeometryDimension.esriGeometry2Dimension; } }
        public int GeometryCount { get { return Rings.Count; } }
        public IGeometry get_Geometry(int index) { return Rings[index]; }
        public void AddGeometry(IGeometry inGeometry, ref object before, ref object after) { Insert(Rings, (RingClass)inGeometry, before, after); }
        public int PointCount { get { return Points().Count(); } }

        public IPoint get_Point(int index)
        {
            var p = Points().ElementAt(index);
            return new PointClass { X = p.X, Y = p.Y, SpatialReference = SpatialReference };
        }

        public IEnumVertex EnumVertices { get { return new EnumVertex(Paths(), SpatialReference); } }
        public IEnumSegment EnumSegments { get { return new EnumSegment(Paths()); } }

        public void SetRectangle(IEnvelope inEnvelope)
        {
            var ring = new RingClass();
            ring.SetRectangle(inEnvelope);
            Rings = new List<RingClass> { ring };
            SpatialReference = inEnvelope.SpatialReference;
        }

        private static bool RingInside(RingClass inner, RingClass outer)
        {
            return inner != outer && inner.Vertices.All(p => AreaContains(outer.Paths(), p));
        }

        private int Depth(RingClass ring) { return Rings.Count(r => RingInside(ring, r)); }

        /// <summary>
        /// Exterior and interior rings are told apart by how many rings enclose them, not by their
        /// direction. In ArcObjects a clockwise ring is exterior and a counterclockwise one is
        /// interior, so here ring direction changes nothing.
        /// </summary>
        private IEnumerable<RingClass> Exteriors() { return Rings.Where(r => Depth(r) % 2 == 0); }

        private IEnumerable<RingClass> Interiors(RingClass exterior)
        {
            int depth = Depth(exterior);
            return Rings.Where(r => Depth(r) == depth + 1 && RingInside(r, exterior));
        }

        public IGeometryBag ExteriorRingBag
        {
            get { return new GeometryBagClass { Items = Exteriors().Cast<IGeometry>().ToList(), SpatialReference = SpatialReference }; }
        }

        public IGeometryBag get_InteriorRingBag(IRing exteriorRing)
        {
            return new GeometryBagClass { Items = Interiors((RingClass)exteriorRing).Cast<IGeometry>().ToList(), SpatialReference = SpatialReference };
        }

        public void Simplify() { }

        public void ConstructUnion(IEnumGeometry geometries)
        {
            Rings.Clear();
            foreach (var g in ((GeometryBagClass)geometries).Items)
            {
                if (SpatialReference == null) SpatialReference = g.SpatialReference;
                UnionWith((PolygonClass)g);
            }
        }

        public IGeometry Union(IGeometry other)
        {
            var result = (PolygonClass)Clone();
            result.UnionWith((PolygonClass)other);
            return result;
        }

        private void UnionWith(PolygonClass other)
        {
            foreach (var exterior in other.Exteriors().ToList())
            {
                if (Rings.Count > 0 && exterior.Vertices.All(p => AreaContains(Paths(), p))) continue;
                foreach (var own in Exteriors().ToList())
                {
                    if (own.Vertices.All(p => AreaContains(other.Paths(), p)))
                    {
                        foreach (var hole in Interiors(own).ToList()) Rings.Remove(hole);
                        Rings.Remove(own);
                    }
                }
                // Exteriors that only partly overlap are both kept as separate rings, so the rings
                // of the result can overlap, whereas ArcObjects merges them into one outline.
                Rings.Add((RingClass)exterior.Clone());
                Rings.AddRange(other.Interiors(exterior).Select(r => (RingClass)r.Clone()));
            }
        }

        public override IClone Clone() { return new PolygonClass { Rings = Rings.Select(r => (RingClass)r.Clone()).ToList(), SpatialReference = SpatialReference }; }
        internal override IEnumerable<List<WKSPoint>> Paths() { return Rings.Select(r => r.Vertices); }
        internal override void Transform(Func<WKSPoint, WKSPoint> f) { foreach (var r in Rings) r.Transform(f); }
    }

    [Guid("6C3D8A2F-4E5B-4D72-8F1C-3B9A7E82D406")]
    public class GeometryEnvironmentClass : IGeometryBridge2
    {
        /// <summary>
        /// Only a RingClass is accepted, so any other point collection, a polygon included, throws
        /// InvalidCastException, whereas ArcObjects sets the points of any IPointCollection4.
        /// </summary>
        public void SetWKSPoints(IPointCollection4 pointCollection, ref WKSPoint[] pointStructures)
        {
            ((RingClass)pointCollection).Vertices = new List<WKSPoint>(pointStructures);
        }
    }

    public class GeographicCoordinateSystemClass : IGeographicCoordinateSystem
    {
        internal GeographicCoordinateSystemClass(int code) { FactoryCode = code; }
        public int FactoryCode { get; private set; }
    }

    public class ProjectedCoordinateSystemClass : ISpatialReference
    {
        internal ProjectedCoordinateSystemClass(int code) { FactoryCode = code; }
        public int FactoryCode { get; private set; }
    }

    /// <summary>Creates spatial references by EPSG code (4000-4999 geographic, other codes projected).</summary>
    [Guid("6C3D8A2F-4E5B-4D72-8F1C-3B9A7E82D407")]
    public class SpatialReferenceEnvironmentClass : ISpatialReferenceFactory2
    {
        public ISpatialReference CreateSpatialReference(int factoryCode)
        {
            if (factoryCode >= 4000 && factoryCode < 5000) return CreateGeographicCoordinateSystem(factoryCode);
            if (factoryCode <= 0) throw new ArgumentException("Invalid spatial reference code " + factoryCode);
            // Any positive code outside 4000 to 4999 gives a projected reference that holds
            // nothing but that code, even if no such coordinate system exists, whereas ArcObjects
            // raises an error for a code it does not know.
            return new ProjectedCoordinateSystemClass(factoryCode);
        }

        public IGeographicCoordinateSystem CreateGeographicCoordinateSystem(int gcsType)
        {
            if (gcsType <= 0) throw new ArgumentException("Invalid geographic coordinate system code " + gcsType);
            return new GeographicCoordinateSystemClass(gcsType);
        }
    }
}
