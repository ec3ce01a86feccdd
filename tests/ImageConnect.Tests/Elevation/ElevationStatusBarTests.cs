/*
 * Checks that moving the mouse over the map puts the server's elevation for the pixel under the
 * mouse into the status bar, in feet and metres. Served works out the expected text on its own
 * from the map point. MouseAt drives DemLayerService.MapMouseMoved until the status bar shows an
 * elevation. The test compares the two in a Web Mercator and a WGS 84 data frame, then zooms out
 * until the service declines to look up elevation.
 */
using System;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geometry;
using ImageConnect.Tests.AddIn;
using ImageryServices;
using WeltaTo.ImageConnect;
using WeltaTo.ImageConnect.Services;
using Xunit;

namespace ImageConnect.Tests.Elevation
{
    public class ElevationStatusBarTests
    {
        static ISpatialReference Srs(int code) { return new SpatialReferenceEnvironmentClass().CreateSpatialReference(code); }

        // The status bar text for the elevation the server gives at the pixel under the mouse.
        static string Served(IMxDocument document, int mouseX, int mouseY, out IPoint wgs84)
        {
            var point = document.ActiveView.ScreenDisplay.DisplayTransformation.ToMapPoint(mouseX, mouseY);
            point.Project(Srs(3857));
            // half is half the Web Mercator world width, about 20037508 m; pixel splits the full
            // width into 8192 tiles of 256 pixels, about 19.11 m each.
            double half = Math.PI * 6378137, pixel = 2 * half / 8192 / 256;
            // The point is snapped to the centre of its pixel: columns count from the west edge
            // and rows from the north edge, so Y is measured down from half, shifted by 0.5 pixel
            // and converted back.
            short metres = Terrain.ElevationAtMercator(-half + (Math.Floor((point.X + half) / pixel) + 0.5) * pixel, half - (Math.Floor((half - point.Y) / pixel) + 0.5) * pixel);
            point.Project(Srs(4326));
            wgs84 = point;
            // Feet are rounded from metres: for example, 1609 m gives 5278.87 ft, shown as 5279.
            return string.Format("Elevation: {0} ft / {1} m", (int)Math.Round(metres * 3.28084), metres);
        }

        static string MouseAt(IApplication application, int mouseX, int mouseY)
        {
            string text = null;
            // The move is repeated because early moves may land while a tile is still loading; the
            // last text is returned even after a timeout, so a failing assert shows it.
            ElevationAccount.WaitFor(() =>
            {
                DemLayerService.MapMouseMoved(null, new MapListenEventArgs { MouseX = mouseX, MouseY = mouseY });
                text = ((StatusBarClass)application.StatusBar).GetMessage(0);
                return text.Contains(" ft / ");
            });
            return text;
        }

        [Fact]
        public void MouseMovesShowTheServedElevationInFeetAndMetresWithinTheScale()
        {
            var application = AddInSession.Application;
            var document = application.MxDocument;
            ElevationAccount.Use(AddInSession.GovernmentConnectId, "gov.analyst", "Gov-Pass-2019", AddInSession.Server.BaseUrl);
            DemLayerService.Stop(); // the next update makes the cache from this account
            document.FocusMap.SpatialReference = Srs(3857);
            var extent = new EnvelopeClass { XMin = -105.0, YMin = 39.73, XMax = -104.97, YMax = 39.75, SpatialReference = Srs(4326) };
            extent.Project(Srs(3857));
            document.ActiveView.Extent = extent;
            DemLayerService.UpdateDemLayer();
            IPoint wgs84;
            Assert.Equal(Served(document, 300, 200, out wgs84), MouseAt(application, 300, 200));
            // The service records the pointer's WGS 84 position, and it must match Served's
            // projected point to six decimal places.
            Assert.Equal(wgs84.X, DemLayerService.LastLongitude.Value, 6);
            Assert.Equal(wgs84.Y, DemLayerService.LastLatitude.Value, 6);

            // A data frame in geographic WGS 84: the same place, the same elevation.
            document.FocusMap.SpatialReference = Srs(4326);
            Assert.Equal(Served(document, 700, 500, out wgs84), MouseAt(application, 700, 500));

            document.FocusMap.SpatialReference = Srs(3857);
            extent = new EnvelopeClass { XMin = -105.5, YMin = 39.5, XMax = -104.5, YMax = 40.0, SpatialReference = Srs(4326) };
            extent.Project(Srs(3857));
            document.ActiveView.Extent = extent;
            DemLayerService.UpdateDemLayer();
            DemLayerService.MapMouseMoved(null, new MapListenEventArgs { MouseX = 300, MouseY = 200 });
            // At a one-degree view elevation is not looked up, so a single move is enough to
            // produce this message.
            Assert.Equal("Elevation:  Scale too small", ((StatusBarClass)application.StatusBar).GetMessage(0));
        }
    }
}
