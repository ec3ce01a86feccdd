/*
 * Tests the OGC helpers: GML polygon reading and writing, EPSG extraction from CRS names,
 * query-string editing, corner text of envelopes and tile matrices, and mapping WFS feature
 * elements onto plain classes. Number-formatting tests run through UnderGermanCulture, which
 * switches the thread to a culture with comma decimals and restores the old culture afterwards.
 * Any code that formats or parses with the current culture therefore fails these tests. Outline
 * reduces an element to its names and leaf texts, so a GML round trip can be compared as text.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using ESRI.ArcGIS.Geometry;
using WeltaTo.OGCUtility;
using WeltaTo.OGCUtility.OGC;
using Xunit;

namespace ImageConnect.Tests.Library
{
    // GML, URN, URI and WFS feature reading of 003.
    public class OgcUtilityTests
    {
        /// <summary>
        /// Coordinates are latitude then longitude, the axis order of EPSG:4326 when named by an
        /// OGC URN.
        /// </summary>
        const string PolygonGml =
            "<gml:Polygon xmlns:gml='http://www.opengis.net/gml/3.2' srsName='urn:ogc:def:crs:EPSG::4326'><gml:exterior><gml:LinearRing>" +
            "<gml:posList>39.5 -105.25 39.75 -105.25 39.75 -104.5 39.5 -104.5 39.5 -105.25</gml:posList></gml:LinearRing></gml:exterior></gml:Polygon>";

        /// <summary>
        /// Two surfaces, the first with a hole, to check that interior rings and several members
        /// survive the round trip.
        /// </summary>
        const string MultiSurfaceGml =
            "<gml:MultiSurface xmlns:gml='http://www.opengis.net/gml/3.2' srsName='urn:ogc:def:crs:EPSG::4326'>" +
            "<gml:surfaceMember><gml:Polygon><gml:exterior><gml:LinearRing>" +
            "<gml:posList>38.8 -77.1 38.95 -77.1 38.95 -76.9 38.8 -76.9 38.8 -77.1</gml:posList></gml:LinearRing></gml:exterior>" +
            "<gml:interior><gml:LinearRing>" +
            "<gml:posList>38.85 -77.05 38.9 -77.05 38.9 -77 38.85 -77 38.85 -77.05</gml:posList></gml:LinearRing></gml:interior></gml:Polygon></gml:surfaceMember>" +
            "<gml:surfaceMember><gml:Polygon><gml:exterior><gml:LinearRing>" +
            "<gml:posList>39.5 -105.25 39.75 -105.25 39.75 -104.5 39.5 -104.5 39.5 -105.25</gml:posList></gml:LinearRing></gml:exterior></gml:Polygon></gml:surfaceMember>" +
            "</gml:MultiSurface>";

        // Element names, and the text of the leaf elements, in document order.
        static string Outline(XElement e)
        {
            // A posList leaf gives posList=39.5 -105.25 and the rest of its text, while an element
            // with children contributes only its name.
            return string.Join("|", e.DescendantsAndSelf().Select(d => d.Name.LocalName + (d.HasElements ? "" : "=" + d.Value)));
        }

        // XML and GML numbers have dots whatever the thread's culture.
        internal static void UnderGermanCulture(Action test)
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // de-DE writes 0.25 as 0,25, so any culture-dependent formatting would show up in the
            // outputs.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try { test(); }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
        }

        [Theory]
        [InlineData(PolygonGml)]
        [InlineData(MultiSurfaceGml)]
        public void GmlToPolygonAndBackKeepsRingsAndLatLonOrder(string gml) => UnderGermanCulture(() =>
        {
            var input = XElement.Parse(gml);
            var polygon = (IPolygon)new GML().GmlToGeometry(input);

            // The first two numbers of the first posList are read with the invariant culture as
            // the expected latitude and longitude.
            var latLon = input.Descendants(GML.PosListElement).First().Value.Split(' ').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            var first = ((IPointCollection)((IGeometryCollection)polygon).get_Geometry(0)).get_Point(0);
            // ArcObjects points hold longitude in X and latitude in Y, so the expected pair is
            // compared in swapped order.
            Assert.Equal(new[] { latLon[0], latLon[1] }, new[] { first.Y, first.X });
            Assert.Equal(4326, polygon.SpatialReference.FactoryCode);
            // The written GML must match the input element by element, including the exact number
            // text, so -77 must come back as -77.
            Assert.Equal(Outline(input), Outline(GeometryToGml.Convert(polygon)));
        });

        [Fact]
        public void GmlReadsPosListOnSeveralLinesWithSrsDimensionOnThePolygon()
        {
            // srsDimension 3 on the polygon makes every third number a height to skip. Tabs and
            // newlines separate values just as spaces do.
            var polygon = new GML().GmlToGeometry(XElement.Parse("<gml:Polygon xmlns:gml='http://www.opengis.net/gml/3.2' srsDimension='3'>" +
                "<gml:exterior><gml:LinearRing><gml:posList>\n\t39.5 -105.25 1600\n\t39.75 -105.25 1600\n\t39.75 -104.5 1600\n\t39.5 -105.25 1600\n" +
                "</gml:posList></gml:LinearRing></gml:exterior></gml:Polygon>"));
            var ring = (IPointCollection)((IGeometryCollection)polygon).get_Geometry(0);
            // Checks one value from each of the first three points: X of the first, Y of the
            // second and X of the third.
            Assert.Equal(new[] { -105.25, 39.75, -104.5 }, new[] { ring.get_Point(0).X, ring.get_Point(1).Y, ring.get_Point(2).X });
        }

        [Fact]
        public void EnvelopeAndTileMatrixCornersUseDotsUnderGermanCulture() => UnderGermanCulture(() =>
        {
            // As the expected text shows, the arguments here are min x, max x, min y and max y,
            // and the lower corner is written latitude first.
            Assert.Equal("39.5 -105.25", new Envelope(-105.25, -104.5, 39.5, 39.75).LowerCorner);
            var corner = Serializer.Deserialize<TileMatrix>("<TileMatrix><TopLeftCorner>-180.5 90.25</TopLeftCorner></TileMatrix>").TopLeftCorner;
            // The first number of the corner text goes into Lat and the second into Lon, in the
            // order written.
            Assert.Equal(new[] { -180.5, 90.25 }, new[] { corner.Lat, corner.Lon });
            // Serializing writes the same text back, with dots.
            Assert.Contains(">-180.5 90.25<", Serializer.Serialize(corner));
        });

        [Fact]
        public void ExtractEpsgReadsOgcUrnsAndRejectsOtherCrs()
        {
            int code = 0;
            Assert.True(URN.ExtractEpsg("urn:ogc:def:crs:EPSG::4326", ref code));
            Assert.Equal(4326, code);
            // The x-ogc form with a version between the colons is read, and so is a bare EPSG
            // code. CRS84 is an OGC code, not an EPSG one, so it is rejected.
            Assert.True(URN.ExtractEpsg("urn:x-ogc:def:crs:EPSG:6.0:3857", ref code));
            Assert.Equal(3857, code);
            Assert.True(URN.ExtractEpsg("EPSG:32613", ref code));
            Assert.Equal(32613, code);
            Assert.False(URN.ExtractEpsg("urn:ogc:def:crs:OGC:1.3:CRS84", ref code));
        }

        [Fact]
        public void UriSetQueryParameterReplacesAddsKeepsOthersAndWritesPort()
        {
            // REQUEST is matched without case; "versions" is not "version", so version is appended.
            Assert.Equal("http://imageryservice.example:80/catalogservice/wfsaccess?ConnectId=abc&request=GetFeature&versions=1&version=2.0.0",
                OgcUtility.UriSetQueryParameter("http://imageryservice.example/catalogservice/wfsaccess?ConnectId=abc&REQUEST=GetCapabilities&versions=1",
                    new[] { "request", "version" }, new[] { "GetFeature", "2.0.0" }));
        }

        /// <summary>
        /// Target class for ReadWFSFeature: properties match child elements by local name without
        /// regard to case, Id takes the gml:id, and Cover is nullable.
        /// </summary>
        public class Area
        {
            public string Id { get; set; }
            public string Name { get; set; }
            public int Revision { get; set; }
            public double? Cover { get; set; }
            public DateTime Created { get; set; }
            public IGeometry Geometry { get; set; }
        }

        /// <summary>
        /// An int Id cannot hold a gml id such as InclusionArea.7.
        /// </summary>
        public class NumberedArea
        {
            public int Id { get; set; }
            public IGeometry Geometry { get; set; }
        }

        [Fact]
        public void ReadWfsFeatureMapsChildrenByLocalNameAndGmlId() => UnderGermanCulture(() =>
        {
            var feature = XElement.Parse(
                "<dg:InclusionArea xmlns:dg='http://www.weltato.com' xmlns:gml='http://www.opengis.net/gml/3.2' gml:id='InclusionArea.7'>" +
                "<dg:NAME>Denver</dg:NAME><dg:revision>3</dg:revision><dg:cover>0.25</dg:cover><dg:created>not a date</dg:created><dg:project_id>DEN-2024-01</dg:project_id>" +
                "<dg:geometry>" + PolygonGml + "</dg:geometry></dg:InclusionArea>");
            var reader = new WfsFeatureClass<Area>();

            // created cannot become a DateTime and project_id has no matching property, so both
            // are recorded rather than thrown.
            var area = reader.ReadWFSFeature(feature);

            Assert.Equal(new object[] { "InclusionArea.7", "Denver", 3, 0.25 }, new object[] { area.Id, area.Name, area.Revision, area.Cover });
            Assert.Equal(5, ((IPointCollection)area.Geometry).PointCount);
            Assert.Equal(new[] { "project_id" }, reader.UnrecognizedWfsAttributes);
            // ConversionErrorCounts is keyed by the element's local name.
            Assert.Equal(1, reader.ConversionErrorCounts["created"]);

            // A gml id that does not fit the type's id property is counted like any other value.
            var numbered = new WfsFeatureClass<NumberedArea>();
            // A failed id conversion does not stop the rest of the feature, so the geometry is
            // still read.
            Assert.Equal(5, ((IPointCollection)numbered.ReadWFSFeature(feature).Geometry).PointCount);
            Assert.Equal(1, numbered.ConversionErrorCounts["id"]);
        });
    }
}
