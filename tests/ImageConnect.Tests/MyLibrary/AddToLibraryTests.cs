/*
 * Tests the Add to Library view model after a direct login through LibraryLogin. MapAroundDenver
 * clears the focus map, sets a Web Mercator view over Denver and adds five image layers. The
 * ADD_TO_LIBRARY_EXTENT message must then request only the visible images over that view, with a
 * WGS 84 box and its ground area. The last test sets the request from one catalog feature, checks
 * names and formats against CanExecute, runs the command and reads the order back from the library
 * service.
 */
using System;
using System.Linq;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geometry;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using ImageConnect.Tests.AddIn;
using ImageConnect.Tests.Library;
using WeltaTo.ImageConnect;
using WeltaTo.ImageConnect.Layers;
using WeltaTo.ImageConnect.Models;
using WeltaTo.ImageConnect.ViewModel;
using Xunit;

namespace ImageConnect.Tests.MyLibrary
{
    // J16-J18: the request the Add to Library dialog is opened with, and submitting it.
    public class AddToLibraryTests
    {
        /// <summary>
        /// Semi-major axis of WGS 84 in metres, the sphere radius of Web Mercator, used to convert
        /// between degrees and metres.
        /// </summary>
        const double R = 6378137;
        /// <summary>
        /// Inside1 and Inside2 are visible over the view, Hidden overlaps it but is not visible,
        /// and Elsewhere lies over Washington.
        /// </summary>
        const string Inside1 = "814fd2f0-1cd1-4674-b992-946a6d29307e", Inside2 = "350facf0-3638-4651-a15f-c66b89180b74",
            Hidden = "5b38b8b3-268f-4930-ba11-105ba04d097f", Elsewhere = "c1450995-1f6b-4d17-92d7-e14ce4c479c6";

        // The map (Web Mercator) shows 20 km x 15 km (the display's 4:3) around (-104.95, 39.75), with image
        // layers of Denver (two visible, one hidden), one of Washington DC and the base layer.
        static IMap MapAroundDenver()
        {
            // Starts from an empty focus map so that only the layers added here count.
            IMap map = AddInSession.Application.MxDocument.FocusMap;
            while (map.LayerCount > 0) map.DeleteLayer(map.Layer[0]);
            map.SpatialReference = WeltaTo.ArcGisUtility.Utility.CreateSpatialReferenceBySRID(3857);
            // Spherical Mercator projection of the centre: x = longitude in radians × R and y = R
            // ln tan(π/4 + latitude/2); for -104.95° this gives x ≈ -11.68 million metres.
            double x = -104.95 * Math.PI / 180 * R, y = R * Math.Log(Math.Tan(Math.PI / 4 + 39.75 * Math.PI / 360));
            ((IActiveView)map).Extent = new EnvelopeClass { XMin = x - 10000, XMax = x + 10000, YMin = y - 7500, YMax = y + 7500, SpatialReference = map.SpatialReference };
            // The expected request lists only Inside1 and Inside2, not Hidden, Elsewhere or the
            // world-wide base layer.
            AddImageLayer(map, Inside1, -105.08, 39.655, -104.88, 39.835, true, new DGWMTSLayerExtension { DefaultImagery = true });
            AddImageLayer(map, Inside2, -105.02, 39.69, -104.85, 39.86, true, new DGWMTSLayerExtension { AdditionalImagery = true });
            AddImageLayer(map, Hidden, -105.12, 39.635, -104.96, 39.78, false, new DGWMTSLayerExtension { DefaultImagery = true });
            AddImageLayer(map, Elsewhere, -77.12, 38.81, -76.93, 38.99, true, new DGWMTSLayerExtension { DefaultImagery = true });
            AddImageLayer(map, "base", -180, -85, 180, 85, true, new DGWMTSLayerExtension { BaseLayer = true });
            return map;
        }

        static void AddImageLayer(IMap map, string featureId, double xmin, double ymin, double xmax, double ymax, bool visible, DGWMTSLayerExtension extension)
        {
            var footprint = new PolygonClass();
            // Footprints are in AddInEnvironment.DefaultSREF degrees while the map is in Web
            // Mercator metres.
            footprint.SetRectangle(new EnvelopeClass { XMin = xmin, YMin = ymin, XMax = xmax, YMax = ymax, SpatialReference = AddInEnvironment.DefaultSREF });
            // The catalog feature on the extension carries the id that the request lists.
            extension.CatalogFeature = new CatalogFeature { FeatureId = featureId, Geometry = footprint };
            var layer = new WMTSLayerClass { Name = featureId, Visible = visible };
            layer.AddExtension(extension);
            map.AddLayer(layer);
        }

        // What ButtonAddToLibraryByExtent.OnClick sends; the callback (opening the dialog) runs when the request is set.
        static bool SendAddExtent()
        {
            bool opened = false;
            // The callback only records that it ran; the receiver calls it once the request is
            // set.
            var message = new NotificationMessageWithCallback(NotificationTokens.ADD_TO_LIBRARY_EXTENT, new Action(() => opened = true));
            Messenger.Default.Send(message, NotificationTokens.ADD_TO_LIBRARY_EXTENT);
            return opened;
        }

        [Fact]
        public void AddExtent_RequestsVisibleImagesOfTheExtentInWgs84()
        {
            LibraryLogin.LogIn();
            MapAroundDenver();
            var vm = new ViewModelLocator().AddtoLibrary;

            Assert.True(SendAddExtent());

            var options = vm.RequestOptions;
            // The ids are sorted before comparing, so the order in which the request lists them
            // does not matter.
            Assert.Equal(new[] { Inside2, Inside1 }, options.FeatureIds.OrderBy(id => id));
            // Inverse spherical Mercator of the view's bottom edge, lat = 2 atan(exp(y/R)) - π/2,
            // with y the centre's northing minus 7500 m; north adds 7500 m instead.
            double south = (2 * Math.Atan(Math.Exp((R * Math.Log(Math.Tan(Math.PI / 4 + 39.75 * Math.PI / 360)) - 7500) / R)) - Math.PI / 2) * 180 / Math.PI;
            double north = (2 * Math.Atan(Math.Exp((R * Math.Log(Math.Tan(Math.PI / 4 + 39.75 * Math.PI / 360)) + 7500) / R)) - Math.PI / 2) * 180 / Math.PI;
            // Longitude is linear in x, so 10000 m / R is about 0.0898° on each side.
            double west = -104.95 - 10000 / R * 180 / Math.PI, east = -104.95 + 10000 / R * 180 / Math.PI;
            // Each corner is compared to 6 decimal places.
            Assert.Equal(west, options.BBoxObj.LLX, 6);
            Assert.Equal(south, options.BBoxObj.LLY, 6);
            Assert.Equal(east, options.BBoxObj.URX, 6);
            Assert.Equal(north, options.BBoxObj.URY, 6);
            // The area is that of the WGS 84 box on the ground (equal-area), within 0.5 % of the authalic sphere's.
            double sphere = 6371007.2 * 6371007.2 * (east - west) * Math.PI / 180 * (Math.Sin(north * Math.PI / 180) - Math.Sin(south * Math.PI / 180)) / 1e6;
            Assert.InRange(vm.PolyArea, sphere * 0.995, sphere * 1.005);
        }

        // J1/J17: log out (Reregister) and in again; the add-to-library buttons must still reach a view model.
        [Fact]
        public void AddExtent_StillAnsweredAfterLogOutAndNewLogIn()
        {
            LibraryLogin.LogIn();
            // Logging out and in again before the map is built; a new ViewModelLocator is used
            // afterwards so that it reaches what SimpleIoc holds now.
            new ViewModelLocator().ConnectionSettings.LogOut();
            LibraryLogin.LogIn();
            MapAroundDenver();

            Assert.True(SendAddExtent());
            Assert.Equal(new[] { Inside2, Inside1 }, new ViewModelLocator().AddtoLibrary.RequestOptions.FeatureIds.OrderBy(id => id));
        }

        // J16 sets the request from the selected layer's image; J18 submits the dialog's name and options.
        [Fact]
        public void AddToLibraryCommand_OrdersTheImageWithTheDialogsOptions()
        {
            var service = LibraryLogin.LogIn();
            var vm = new ViewModelLocator().AddtoLibrary;
            var footprint = new PolygonClass();
            footprint.SetRectangle(new EnvelopeClass { XMin = -105.08, YMin = 39.655, XMax = -104.88, YMax = 39.835, SpatialReference = AddInEnvironment.DefaultSREF });
            // Sets the request from one catalog feature's id and footprint, as selecting a layer's
            // image does.
            vm.SetLibraryRequestByCatalogItem(new CatalogFeature { FeatureId = Inside1, Geometry = footprint });

            // A slash in the name and a 50-character name both keep the command disabled.
            vm.Name = "bad/name";
            Assert.False(vm.AddToLibraryCommand.CanExecute(null));
            vm.Name = new string('a', 50);
            Assert.False(vm.AddToLibraryCommand.CanExecute(null));
            vm.Name = "Denver order " + Guid.NewGuid().ToString("N");
            // RPF_1 and then JPEG are set; the order must carry the last one, which shows in the
            // .jpg item name.
            vm.Format = Format.RPF_1;
            vm.Format = Format.JPEG;
            Assert.True(vm.AddToLibraryCommand.CanExecute(null));
            // Runs the order (on a comma-decimal machine), then fails only at the success window (WPF is not here).
            OgcUtilityTests.UnderGermanCulture(() => Record.Exception(() => vm.AddToLibraryCommand.Execute(null)));

            // Finds the order by its unique name among all of the account's requests.
            var order = service.GetStatusAllLibraryRequestsAsync().Result.JsonResult.data.libraryRequests[0].LibraryRequest.Single(o => o.name == vm.Name);
            // Coordinates are written with dots even under German culture, and the resolution is
            // sent as 0.
            Assert.Contains("bbox=-105.08,39.655,-104.88,39.835;", order.requestOptions);
            Assert.Contains(";resolution=0;", order.requestOptions);
            Assert.Equal(Inside1 + ".jpg", order.requestItems.Single().LibraryRequestItem.Single().name);
        }
    }
}
