/*
 * Pins the add-in's tile, projection, area and enum-description helpers to values worked out by
 * hand formulas. It also checks that GetCurrentDisplayBounds reads the focus map of the shared
 * ArcMap session. The tile tests cross-check TileSystem's pixel, tile, quadkey and Mercator
 * conversions against each other and against the slippy-map formula. The projection test confirms
 * Project returns a new geometry and leaves its input alone. The display test changes the shared
 * map's device frame and restores it in finally, so later tests see the frame they expect.
 */
using System;
using System.Linq;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Geometry;
using ImageConnect.Tests.AddIn;
using Microsoft.MapPoint;
using WeltaTo.ImageConnect;
using WeltaTo.ImageConnect.Models;
using Xunit;

namespace ImageConnect.Tests.AddInRules
{
    // The add-in's own rules that the elevation cache, the library requests and the catalog queries rest on.
    public class AddInRulesTests
    {
        /// <summary>
        /// R is the Web Mercator sphere radius in metres.
        /// </summary>
        const double R = 6378137, Half = Math.PI * R;
        // Denver; its Web Mercator tile at level 13 by the slippy-map formula x = (lon + 180) / 360 * 2^z,
        // y = (1 - asinh(tan lat) / pi) / 2 * 2^z: (1706.887, 3109.053), pixels (436963.17, 795917.53).
        const double Lat = 39.7392, Lon = -104.9903;

        [Fact]
        public void TileSystem_GivesBingsValuesForTheWebMercatorTiling()
        {
            int x, y, level;
            TileSystem.LatLongToPixelXY(Lat, Lon, 13, out x, out y);
            // The exact pixels are 436963.17 and 795917.53, and the results 436963 and 795918 fit
            // rounding to the nearest pixel rather than truncation.
            Assert.Equal(new[] { 436963, 795918 }, new[] { x, y });
            TileSystem.LatLongToTileXY(Lat, Lon, 13, out x, out y);
            // Tile indices are pixels over 256, floored: 436963 / 256 = 1706.9 gives 1706, and
            // 795918 / 256 = 3109.05 gives 3109.
            Assert.Equal(new[] { 1706, 3109 }, new[] { x, y });
            TileSystem.LatLongToPixelXY(90, -200, 1, out x, out y); // clipped to the north-west corner
            Assert.Equal(new[] { 0, 0 }, new[] { x, y });
            // Level 1 is 512 pixels wide, so the south-east clip lands on the last pixel, 511.
            TileSystem.LatLongToPixelXY(-90, 200, 1, out x, out y);
            Assert.Equal(new[] { 511, 511 }, new[] { x, y });

            // Bing Maps Tile System: tile (3, 5) at level 3 is quadkey "213".
            Assert.Equal("213", TileSystem.TileXYToQuadKey(3, 5, 3));
            // Decoding gives back the level as well as the tile, the level being the key's length.
            TileSystem.QuadKeyToTileXY("213", out x, out y, out level);
            Assert.Equal(new[] { 3, 5, 3 }, new[] { x, y, level });
            TileSystem.QuadKeyToTileXY(TileSystem.TileXYToQuadKey(1706, 3109, 13), out x, out y, out level);
            Assert.Equal(new[] { 1706, 3109, 13 }, new[] { x, y, level });
            // Quadkey digits run 0 to 3, so a 4 throws ArgumentException.
            Assert.Throws<ArgumentException>(() => TileSystem.QuadKeyToTileXY("214", out x, out y, out level));

            // Bing's table: level 13, 19.1093 m/pixel, 1 : 72,223.96 at the equator at 96 dpi.
            Assert.Equal(19.1093, TileSystem.PixelSizeMeters(13), 4);
            // Level 0 spreads the equator's 40075016.686 m over 256 pixels, and each level halves
            // the pixel size.
            Assert.Equal(156543.0339, TileSystem.PixelSizeMeters(0), 4);
            Assert.Equal(72223.96, TileSystem.MapScale(0, 13, 96), 2);
            // Ground scale shrinks with cos(latitude), and cos 60° = 0.5 halves the equator's
            // figure.
            Assert.Equal(72223.96 / 2, TileSystem.MapScale(60, 13, 96), 2);
        }

        [Fact]
        public void TileSystem_MercatorTilesAgreeWithTheLatLongTilesAndTheirCorners()
        {
            // Converts the point to Web Mercator metres by hand, x = λR and y = R ln tan(π/4 +
            // φ/2), independently of TileSystem.
            double mx = Lon * Math.PI / 180 * R, my = R * Math.Log(Math.Tan(Math.PI / 4 + Lat * Math.PI / 360));
            double tx, ty, west, north, east, south;
            TileSystem.MercatorToTileXY(mx, my, 13, out tx, out ty);
            // MercatorToTileXY returns fractional tile coordinates, which match the slippy-map
            // values given above to four places.
            Assert.Equal(1706.8874, tx, 4);
            Assert.Equal(3109.0529, ty, 4);

            TileSystem.TileXYToMercator(1706, 3109, 13, out west, out north);
            TileSystem.TileXYToMercator(1707, 3110, 13, out east, out south);
            // A level-13 tile spans 256 pixels of 19.1093 m, about 4892 m, and is square.
            Assert.Equal(TileSystem.PixelSizeMeters(13) * 256, east - west, 6);
            Assert.Equal(east - west, north - south, 6);
            Assert.True(west < mx && mx < east && south < my && my < north);
            // A tile's north-west corner maps back to whole tile indices.
            TileSystem.MercatorToTileXY(west, north, 13, out tx, out ty);
            Assert.Equal(1706, tx, 9);
            Assert.Equal(3109, ty, 9);

            // The single level-0 tile covers the whole Web Mercator square, ±π·R ≈
            // ±20037508.342789 m on both axes.
            TileSystem.TileXYToMercator(0, 0, 0, out west, out north);
            TileSystem.TileXYToMercator(1, 1, 0, out east, out south);
            Assert.Equal(new[] { -20037508.342789, 20037508.342789, 20037508.342789, -20037508.342789 },
                new[] { Math.Round(west, 6), Math.Round(north, 6), Math.Round(east, 6), Math.Round(south, 6) });
        }

        static ISpatialReference Srs(int code) { return WeltaTo.ArcGisUtility.Utility.CreateSpatialReferenceBySRID(code); }

        [Fact]
        public void Project_RoundTripsWgs84ThroughWebMercatorAndLeavesTheOriginal()
        {
            var polygon = new PolygonClass();
            polygon.SetRectangle(new EnvelopeClass { XMin = -105.1, YMin = 39.6, XMax = -104.8, YMax = 39.9, SpatialReference = Srs(4326) });

            // Project takes an EPSG code and returns a geometry in that system.
            var mercator = ((IGeometry)polygon).Project(3857);
            Assert.Equal(3857, mercator.SpatialReference.FactoryCode);
            Assert.Equal(-105.1 * Math.PI / 180 * R, mercator.Envelope.XMin, 6);
            Assert.Equal(R * Math.Log(Math.Tan(Math.PI / 4 + 39.9 * Math.PI / 360)), mercator.Envelope.YMax, 6);
            // The source polygon keeps its spatial reference and coordinates, so Project does not
            // alter its input.
            Assert.Equal(4326, polygon.SpatialReference.FactoryCode);
            Assert.Equal(-105.1, polygon.Envelope.XMin);

            var back = (IPolygon)mercator.Project(4326);
            Assert.Equal(4326, back.SpatialReference.FactoryCode);
            // Rounding to nine places absorbs the floating error left by the two projections.
            Assert.Equal(new[] { -105.1, 39.6, -104.8, 39.9 },
                new[] { Math.Round(back.Envelope.XMin, 9), Math.Round(back.Envelope.YMin, 9), Math.Round(back.Envelope.XMax, 9), Math.Round(back.Envelope.YMax, 9) });
            // Projecting back to 4326 leaves the Mercator geometry unchanged as well.
            Assert.Equal(3857, mercator.SpatialReference.FactoryCode);
        }

        [Fact]
        public void CalculateAlbersPolyAreaSqKM_GivesTheEllipsoidAreaOfTheEnvelope()
        {
            // WGS 84 ellipsoid surface: 510,065,621.724 km². The cells: Simpson's rule (200,000 steps) over
            // a²(1 - e²) cos φ / (1 - e² sin² φ)² dφ dλ.
            Assert.Equal(510065621.724, new EnvelopeClass { XMin = -180, YMin = -90, XMax = 180, YMax = 90 }.CalculateAlbersPolyAreaSqKM(), 2);
            // A one-degree cell at the equator is about 111.32 km by 110.57 km.
            Assert.Equal(12308.4639, new EnvelopeClass { XMin = 0, YMin = 0, XMax = 1, YMax = 1 }.CalculateAlbersPolyAreaSqKM(), 3);
            // A 7 by 4 degree box comes to about 28 equatorial one-degree cells times cos 39° ≈
            // 0.78, because east-west widths shrink away from the equator.
            Assert.Equal(269216.890, new EnvelopeClass { XMin = -109.05, YMin = 37, XMax = -102.05, YMax = 41 }.CalculateAlbersPolyAreaSqKM(), 2);
        }

        [Fact]
        public void EnumDescriptions_MapTileSizesOntoPixelWidthsAndBack()
        {
            // What AddtoLibraryViewModel sends as Width and Height for the chosen tile size; WidthHeight.tsRPF shares 8192.
            Assert.Equal(new[] { 8192, 14336, 16384, 8192 }, new[] { TileSize.ts8192, TileSize.ts14336, TileSize.ts16384, TileSize.tsRPF }
                .Select(t => (int)t.GetDescription().GetEnumValueFromDescription<WidthHeight>()));
            // A description can differ from the member name, as it does here with the parentheses.
            Assert.Equal("NITF2.1 (NCDRD)", Format.NITF2_1_NCDRD.GetDescription());
            Assert.Equal(Format.NITF2_1, "NITF2.1".GetEnumValueFromDescription<Format>());
            Assert.Equal("Bicubic", Interpolation.Bicubic.GetDescription());
            // A description that no WidthHeight member carries throws ArgumentException instead of
            // yielding a default.
            Assert.Throws<ArgumentException>(() => "4096 x 4096".GetEnumValueFromDescription<WidthHeight>());
        }

        [Fact]
        public void GetCurrentDisplayBounds_GivesTheFocusMapsExtentAndItsDisplaySizeInPixels()
        {
            IMap map = AddInSession.Application.MxDocument.FocusMap;
            var view = (IActiveView)map;
            // A Web Mercator map, so the extent is set and read back in metres.
            map.SpatialReference = Srs(3857);
            // Saved so it can be restored in finally, because the focus map belongs to the session
            // that every add-in test shares.
            var transformation = view.ScreenDisplay.DisplayTransformation;
            tagRECT frame = transformation.DeviceFrame;
            try
            {
                // Width 810 − 10 = 800 and height 520 − 20 = 500: the frame's offsets drop out of
                // the size.
                transformation.DeviceFrame = new tagRECT { left = 10, top = 20, right = 810, bottom = 520 };
                view.Extent = new EnvelopeClass { XMin = -11690000, YMin = 4820000, XMax = -11674000, YMax = 4830000, SpatialReference = map.SpatialReference };
                IEnvelope envelope;
                int width, height;
                AddInEnvironment.GetCurrentDisplayBounds(out envelope, out width, out height);
                Assert.Equal(new double[] { -11690000, 4820000, -11674000, 4830000, 800, 500 },
                    new double[] { envelope.XMin, envelope.YMin, envelope.XMax, envelope.YMax, width, height });
                Assert.Equal(3857, envelope.SpatialReference.FactoryCode);
            }
            finally
            {
                transformation.DeviceFrame = frame;
            }
        }
    }
}
