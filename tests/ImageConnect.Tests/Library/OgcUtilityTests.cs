using System;
using System.Globalization;
using System.Linq;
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
        const string PolygonGml =
            "<gml:Polygon xmlns:gml='http://www.opengis.net/gml/3.2' srsName='urn:ogc:def:crs:EPSG::4326'><gml:exterior><gml:LinearRing>" +
            "<gml:posList>39.5 -105.25 39.75 -105.25 39.75 -104.5 39.5 -104.5 39.5 -105.25</gml:posList></gml:LinearRing></gml:exterior></gml:Polygon>";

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
            return string.Join("|", e.DescendantsAndSelf().Select(d => d.Name.LocalName + (d.HasElements ? "" : "=" + d.Value)));
        }

        [Theory]
        [InlineData(PolygonGml)]
        [InlineData(MultiSurfaceGml)]
        public void GmlToPolygonAndBackKeepsRingsAndLatLonOrder(string gml)
        {
            var input = XElement.Parse(gml);
            var polygon = (IPolygon)new GML().GmlToGeometry(input);

            var latLon = input.Descendants(GML.PosListElement).First().Value.Split(' ').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            var first = ((IPointCollection)((IGeometryCollection)polygon).get_Geometry(0)).get_Point(0);
            Assert.Equal(new[] { latLon[0], latLon[1] }, new[] { first.Y, first.X });
            Assert.Equal(4326, polygon.SpatialReference.FactoryCode);
            Assert.Equal(Outline(input), Outline(GeometryToGml.Convert(polygon)));
        }

        [Fact]
        public void ExtractEpsgReadsOgcUrnsAndRejectsOtherCrs()
        {
            int code = 0;
            Assert.True(URN.ExtractEpsg("urn:ogc:def:crs:EPSG::4326", ref code));
            Assert.Equal(4326, code);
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

        public class Area
        {
            public string Id { get; set; }
            public string Name { get; set; }
            public int Revision { get; set; }
            public DateTime Created { get; set; }
            public IGeometry Geometry { get; set; }
        }

        [Fact]
        public void ReadWfsFeatureMapsChildrenByLocalNameAndGmlId()
        {
            var feature = XElement.Parse(
                "<dg:InclusionArea xmlns:dg='http://www.weltato.com' xmlns:gml='http://www.opengis.net/gml/3.2' gml:id='InclusionArea.7'>" +
                "<dg:NAME>Denver</dg:NAME><dg:revision>3</dg:revision><dg:created>not a date</dg:created><dg:project_id>DEN-2024-01</dg:project_id>" +
                "<dg:geometry>" + PolygonGml + "</dg:geometry></dg:InclusionArea>");
            var reader = new WfsFeatureClass<Area>();

            var area = reader.ReadWFSFeature(feature);

            Assert.Equal(new object[] { "InclusionArea.7", "Denver", 3 }, new object[] { area.Id, area.Name, area.Revision });
            Assert.Equal(5, ((IPointCollection)area.Geometry).PointCount);
            Assert.Equal(new[] { "project_id" }, reader.UnrecognizedWfsAttributes);
            Assert.Equal(1, reader.ConversionErrorCounts["created"]);
        }
    }
}
