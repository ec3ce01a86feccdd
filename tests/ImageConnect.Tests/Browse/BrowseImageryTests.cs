/*
 * Exercises the browse path of the shared session against the imagery service. It covers what the
 * default and full catalog queries return for a box, how the default imagery group layer in the
 * focus map follows the default list, and how FilterLayer applies each checked limit to one image.
 * It also covers the RPM polygons a government account sees and which accounts can build the
 * VISNAV WMTS layer. Each test logs in through BrowseLogin, which rewrites the shared settings and
 * services, so the constructor first clears the focus map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.GISClient;
using ImageConnect.Tests.AddIn;
using WeltaTo.ArcGisUtility;
using WeltaTo.ImageConnect.Layers;
using WeltaTo.ImageConnect.Models;
using WeltaTo.ImageConnect.ViewModel;
using Xunit;

namespace ImageConnect.Tests.Browse
{
    // J4, J12: what a pan or zoom within the detail scale fetches and shows, and the VISNAV layer.
    public class BrowseImageryTests
    {
        /// <summary>
        /// Feature ids that the catalog returns for the Denver and Washington boxes below.
        /// </summary>
        const string Denver2023 = "814fd2f0-1cd1-4674-b992-946a6d29307e", DenverMosaic = "973b154b-3a2c-4f4e-a9fa-26c24220e084";
        const string Washington2024 = "c1450995-1f6b-4d17-92d7-e14ce4c479c6", DenverGe01 = "5b38b8b3-268f-4930-ba11-105ba04d097f";

        // The default imagery group is filled from the focus map's layers: start from an empty map.
        public BrowseImageryTests() { AddInSession.Reset(); }

        /// <summary>
        /// Sorted so the assertions do not depend on the order the service returns.
        /// </summary>
        static IEnumerable<string> Ids(IEnumerable<CatalogFeature> features) { return features.Select(f => f.FeatureId).OrderBy(id => id); }

        [Fact]
        public void DefaultAndAllImagesOfTheExtentComeBack()
        {
            var service = BrowseLogin.LogIn(AddInSession.CommercialConnectId);
            // Runs both queries for the same box at a 1024 by 768 display; .Result blocks until
            // each finishes.
            Func<ESRI.ArcGIS.Geometry.IEnvelope, IEnumerable<string>[]> fetch = box => new[]
            {
                Ids(service.FetchDefaultCatalogItems(box, 1024, 768, CancellationToken.None).Result),
                Ids(service.FetchAllCatalogItems(box, 1024, 768, CancellationToken.None).Result),
            };

            var denver = fetch(BrowseLogin.Box(-105.05, 39.70, -104.95, 39.80));
            Assert.Equal(new[] { Denver2023, DenverMosaic }, denver[0]);
            // The full query finds seven images in the Denver box, and the default pair is among
            // them.
            Assert.Equal(7, denver[1].Count());
            Assert.Empty(denver[0].Except(denver[1]));

            // A thin strip at the west edge: no default image covers it, yet one image appears in
            // the full list.
            var westEdge = fetch(BrowseLogin.Box(-105.115, 39.70, -105.105, 39.75));
            Assert.Empty(westEdge[0]);
            Assert.Equal(new[] { DenverGe01 }, westEdge[1]);

            Assert.Equal(new[] { Washington2024 }, fetch(BrowseLogin.Box(-77.05, 38.88, -77.00, 38.92))[0]);
        }

        [Fact]
        public void DefaultImageryGroupKeepsOneWmtsLayerPerDefaultImage()
        {
            var service = BrowseLogin.LogIn(AddInSession.CommercialConnectId);
            var box = BrowseLogin.Box(-105.00, 39.72, -104.96, 39.76);
            var defaults = service.FetchDefaultCatalogItems(box, 1024, 768, CancellationToken.None).Result.ToList();
            var map = BrowseLogin.ZoomTo(box);
            // Asserted so that a zoom that misses the fetch scale fails here rather than in the
            // group update.
            Assert.True(service.WithinFetchScale);
            var vm = new CatalogItemsViewModel(service);
            vm.Unregister();
            // UpdateDefaultImageryToc is private, so it is invoked by reflection; below it returns
            // true when the group changed and false when nothing changed.
            var updateToc = typeof(CatalogItemsViewModel).GetMethod("UpdateDefaultImageryToc", BindingFlags.Instance | BindingFlags.NonPublic);
            Func<List<ILayer>> group = () =>
            {
                // Reads the group's sublayers afresh on each call, so the list reflects the latest
                // update.
                var found = Utility.FindLayerByNameAndType<IGroupLayer>(map, CatalogItemsViewModel.DefaultImagesGroupLayerName) as ICompositeLayer;
                return Enumerable.Range(0, found.Count).Select(i => found.Layer[i]).ToList();
            };

            vm.CatalogItemsDefault = defaults;
            Assert.True((bool)updateToc.Invoke(vm, null));
            var layers = group();
            Assert.Equal(new[] { Denver2023, DenverMosaic }, layers.Select(l => Utility.GetLayerExtension<DGWMTSLayerExtension>(l).CatalogFeature.FeatureId).OrderBy(id => id));
            var mosaic = layers.Single(l => Utility.GetLayerExtension<DGWMTSLayerExtension>(l).CatalogFeature.FeatureId == DenverMosaic);
            Assert.Equal("2021-10-01 - WV02 - Mosaic Product", mosaic.Name);
            // The layers are added hidden.
            Assert.False(mosaic.Visible);
            // Each layer is tied to its image by a cql_filter on feature_id in the WMTS
            // dimensions.
            Assert.Equal("feature_id='" + DenverMosaic + "'", ((IWMTSLayer)mosaic).Dimensions.GetProperty("cql_filter"));

            // The next refresh keeps the layer of an image still in view and drops the others.
            vm.CatalogItemsDefault = defaults.Where(f => f.FeatureId == DenverMosaic).ToList();
            Assert.True((bool)updateToc.Invoke(vm, null));
            // The same instance: a layer whose image is still in the list is kept, not rebuilt.
            Assert.Same(mosaic, group().Single());
            // A refresh with an unchanged list reports no change.
            Assert.False((bool)updateToc.Invoke(vm, null));
            // Removes the group so the focus map is empty again for whatever runs next.
            map.DeleteLayer((ILayer)Utility.FindLayerByNameAndType<IGroupLayer>(map, CatalogItemsViewModel.DefaultImagesGroupLayerName));
        }

        [Fact]
        public void FilterLayerKeepsOnlyImagesWithinEveryCheckedLimit()
        {
            // FilterLayer only needs the image and the filter, so no service is passed.
            var vm = new CatalogItemsViewModel(null);
            vm.Unregister();
            var image = new CatalogFeature
            {
                AcquisitionDate = new DateTime(2023, 9, 14), Source = "WV03", SourceUnit = "Strip", CloudCover = 0.02,
                SunElevation = 48.2, OffNadirAngle = 14.6, CE90Accuracy = "5.0 meters",
            };
            // Each case starts from the default filter and turns on one limit, so a failing case
            // points at that limit alone.
            Func<Action<FilterImagery>, bool> passes = check =>
            {
                var filter = FilterImagery.CreateDefault();
                check(filter);
                return vm.FilterLayer(image, filter);
            };

            // With no limit checked, the image passes.
            Assert.True(passes(f => { }));
            Assert.False(passes(f => { f.FilterOnFromDate = true; f.FromDate = new DateTime(2024, 1, 1); }));
            Assert.False(passes(f => { f.FilterOnToDate = true; f.ToDate = new DateTime(2023, 1, 1); }));
            // Cloud cover 0.02 is a fraction: a 2 percent limit passes at equality, and 1 percent
            // fails.
            Assert.True(passes(f => { f.FilterOnCloudCover = true; f.CloudCoverPercent = 2; }));
            Assert.False(passes(f => { f.FilterOnCloudCover = true; f.CloudCoverPercent = 1; }));
            // A sun elevation of 48.2 fails a 50 degree minimum, and an off-nadir angle of 14.6
            // fails a 10 degree maximum.
            Assert.False(passes(f => { f.FilterOnSunElevation = true; f.SunElevationDegrees = 50; }));
            Assert.False(passes(f => { f.FilterOnOffNadirAngle = true; f.OffNadirAngleDegrees = 10; }));
            // CE90 "5.0 meters" is compared as 5: a 4 m limit fails it, and 5 m passes at
            // equality.
            Assert.False(passes(f => { f.FilterOnCE90 = true; f.CE90Meters = 4; }));
            Assert.True(passes(f => { f.FilterOnCE90 = true; f.CE90Meters = 5; }));
            // The mosaic-only limit rejects this Strip image until SourceUnit becomes
            // MosaicProduct below.
            Assert.False(passes(f => { f.FilterOnMosaicProduct = true; }));
            // With the sensor limit on, the image passes only when its own Source, WV03, is among
            // the checked sensors.
            Assert.False(passes(f => { f.FilterOnSensor = true; f.Sensors.Single(s => s.Name == "WV02").FilterOnSensor = true; }));
            Assert.True(passes(f => { f.FilterOnSensor = true; f.Sensors.Single(s => s.Name == "WV03").FilterOnSensor = true; }));
            image.SourceUnit = CatalogFeature.MosaicProduct;
            Assert.True(passes(f => { f.FilterOnMosaicProduct = true; }));
        }

        [Fact]
        public void GovernmentAccountFetchesTheRpmPolygonsInView()
        {
            var service = BrowseLogin.LogIn(AddInSession.GovernmentConnectId, BrowseLogin.GovernmentUser, BrowseLogin.GovernmentPassword);
            // BrowseLogin cleared IsGovernmentAccount, so the login itself must have set it.
            Assert.True(ConnectionSettingsViewModel.IsGovernmentAccount);

            var polygons = service.FetchRpmPolygonItems(BrowseLogin.Box(-105.02, 39.72, -104.93, 39.78), 1024, 768, CancellationToken.None).Result
                .OrderBy(p => p.ChangeDate).ToList();

            // ChangeDate is an int in yyyymmdd form, and Year_Month is its yyyymm part.
            Assert.Equal(new[] { 20220903, 20230614 }, polygons.Select(p => p.ChangeDate));
            Assert.Equal(new[] { "Vegetation Loss", "New Construction" }, polygons.Select(p => p.Type));
            Assert.Equal(202209, polygons[0].Year_Month);
            Assert.All(polygons, p => Assert.False(p.Shape.IsEmpty));
        }

        [Fact]
        public void VisnavLayerIsMadeOnlyForAnAccountThatHasIt()
        {
            var service = BrowseLogin.LogIn(AddInSession.VisnavConnectId, BrowseLogin.VisnavUser, BrowseLogin.VisnavPassword);
            var layer = service.CreateVisnavWmtsLayer();

            Assert.Equal("VISNAV", ((ILayer)layer).Name);
            // The layer is not drawn when zoomed out past 1:300,000.
            Assert.Equal(300000, ((ILayer)layer).MinimumScale);
            Assert.True(Utility.GetLayerExtension<DGWMTSLayerExtension>((ILayer)layer).VisnavLayer);
            // The connection properties carry the WMTS layer name and the account's user name.
            var connection = ((IWMTSConnectionName)((WMTSLayerClass)layer).ConnectionName).ConnectionProperties;
            Assert.Equal("WeltaTo:VisnavLC", connection.GetProperty("LAYERNAME"));
            Assert.Equal(BrowseLogin.VisnavUser, connection.GetProperty("USER"));

            service = BrowseLogin.LogIn(AddInSession.CommercialConnectId);
            // For an account without VISNAV, the call throws a plain Exception whose message names
            // VISNAV; Assert.Throws requires exactly that type.
            Assert.Contains("VISNAV", Assert.Throws<Exception>(() => service.CreateVisnavWmtsLayer()).Message);
        }
    }
}
