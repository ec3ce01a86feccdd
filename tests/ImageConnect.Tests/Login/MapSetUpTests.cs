/*
 * Checks which layers the focus map holds after the LOGGED_IN and LOGGED_OUT messages. LogIn
 * repeats a commercial login without its dialogs. It sets the static view model settings, resolves
 * the view models and services from SimpleIoc, waits for the three connections and then sends
 * LOGGED_IN. Layers collects map layers by name. Every test ends by logging out, so its layers and
 * static settings do not reach the next test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using ImageConnect.Tests.AddIn;
using WeltaTo.ImageConnect;
using WeltaTo.ImageConnect.Services;
using WeltaTo.ImageConnect.ViewModel;
using Xunit;

namespace ImageConnect.Tests.Login
{
    // J2 and J2b: LayerApplicationService's answer to LOGGED_IN and LOGGED_OUT in the focus map.
    public class MapSetUpTests
    {
        /// <summary>
        /// The layer names the tests look for; Layers ignores every other name, including the
        /// user's own layers.
        /// </summary>
        const string BaseLayer = "WeltaTo Default Tiled Imagery (WMTS)", SourcePackageLayer = "WeltaTo Source Package Contents";
        /// <summary>
        /// Mosaic id set before login; the source-package test expects it back as the base layer's
        /// mosaicIdentifier dimension.
        /// </summary>
        const string Mosaic = "a374906c-be8a-4f01-97ae-16ead1849475";

        // Each test starts from an empty focus map: other tests leave their layers in the shared session.
        public MapSetUpTests() { AddInSession.Reset(); }

        // A commercial login as ConnectionSettingsViewModel.LogIn makes it (its own path shows WPF dialogs): the view
        // models it asks SimpleIoc for, the three connections, then OnLoginSuccess's LOGGED_IN. Its last receiver, the
        // dialog's close on SOURCE_PACKAGE_FETCHED (CloseConnectionSettings: a Dispatcher call), cannot run here.
        static ConnectionSettingsViewModel LogIn(bool sourcePackage)
        {
            var application = AddInSession.Application;
            // Created through ViewModelLocator, as the login flow does; LogOut is later called on
            // this same instance.
            var connection = new ViewModelLocator().ConnectionSettings;
            // The static settings that LogIn reads: the commercial id, no credential, the source
            // package choice and the mosaic.
            ConnectionSettingsViewModel.ConnectId = AddInSession.CommercialConnectId;
            ConnectionSettingsViewModel.EnableCredentialsChecked = false;
            ConnectionSettingsViewModel.Credential = null;
            ConnectionSettingsViewModel.SourcePackageChecked = sourcePackage;
            ConnectionSettingsViewModel.MosaicId = Mosaic;
            // Resolved only so that SimpleIoc creates it, as LogIn does; the instance is not kept.
            SimpleIoc.Default.GetInstance<CatalogItemsViewModel>();
            // Wait blocks the test thread until all three connections finish; any failure arrives
            // as an AggregateException and fails the test.
            Task.WhenAll(SimpleIoc.Default.GetInstance<IOGCWFSService>().ConnectAsync(ConnectionSettingsViewModel.ServiceEndpointWFS, ConnectionSettingsViewModel.ConnectId, null),
                SimpleIoc.Default.GetInstance<IOGCWMTSService>().ConnectAsync(ConnectionSettingsViewModel.ServiceEndpointWMTS, ConnectionSettingsViewModel.ConnectId, null),
                SimpleIoc.Default.GetInstance<IGeoServerService>().LoadInclusionAreaLayer(ConnectionSettingsViewModel.ServiceEndpointWFS,
                    ConnectionSettingsViewModel.WfsFeatureTypeNamespace, "InclusionArea", ConnectionSettingsViewModel.ConnectId, null, CancellationToken.None)).Wait();

            // The message carries the current thread's dispatcher; Record.Exception catches
            // whatever a receiver throws, so the expected dialog-close failure can be told apart
            // from any other.
            var closing = Record.Exception(() => Messenger.Default.Send(new NotificationMessage<Dispatcher>(Dispatcher.CurrentDispatcher, string.Empty), NotificationTokens.LOGGED_IN));
            // Passes when nothing was thrown or when the trace mentions CloseConnectionSettings;
            // any other exception fails the test with its full text.
            Assert.True(closing == null || closing.ToString().Contains("CloseConnectionSettings"), closing?.ToString());
            return connection;
        }

        static List<ILayer> Layers(params string[] names)
        {
            var layers = new List<ILayer>();
            // Layers[null, true] enumerates every layer in the map, including layers inside group
            // layers, with no type filter.
            var all = AddInSession.Application.MxDocument.FocusMap.Layers[null, true];
            for (var layer = all.Next(); layer != null; layer = all.Next())
                if (names.Contains(layer.Name))
                    layers.Add(layer);
            return layers;
        }

        [Fact]
        public void LoggedIn_CommercialAddsTheBaseWmtsLayerOfTheStandardProfile()
        {
            var connection = LogIn(false);
            try
            {
                // Single over both names shows that a login without a source package adds only the
                // base layer.
                var layer = (IWMTSLayer)Layers(BaseLayer, SourcePackageLayer).Single();
                Assert.Equal(BaseLayer, ((ILayer)layer).Name);
                // The commercial account's standard profile is carried by the featureProfile
                // dimension.
                Assert.Equal("Global_Currency_Profile", layer.Dimensions.GetProperty("featureProfile"));
            }
            finally { connection.LogOut(); }
        }

        [Fact]
        public void LoggedIn_SourcePackageAddsItsContentsAndTheBaseLayerOfItsRevision()
        {
            var connection = LogIn(true);
            try
            {
                // The contents layer holds one feature per image in the package, and this package
                // has two.
                var contents = (IFeatureLayer)Layers(SourcePackageLayer).Single();
                var cursor = contents.FeatureClass.Search(null, false);
                int images = 0;
                while (cursor.NextFeature() != null) images++;
                Assert.Equal(2, images);
                // ZoomTo sets the view to the contents' geographic extent; the map shows it in its own Web Mercator.
                var map = AddInSession.Application.MxDocument.FocusMap;
                // The view extent is in the map's projection, so the contents' area is projected
                // into it before the containment check.
                var extent = ((IActiveView)map).Extent;
                var features = contents.AreaOfInterest;
                features.Project(map.SpatialReference);
                Assert.True(extent.XMin <= features.XMin && features.XMax <= extent.XMax && extent.YMin <= features.YMin && features.YMax <= extent.YMax,
                    extent.XMin + " " + extent.YMin + " " + extent.XMax + " " + extent.YMax);
                var layer = (IWMTSLayer)Layers(BaseLayer).Single();
                // With a source package, the base layer switches to this profile and names the
                // mosaic and its version.
                Assert.Equal("Mapmaker_Profile_Vector", layer.Dimensions.GetProperty("featureProfile"));
                Assert.Equal(Mosaic, layer.Dimensions.GetProperty("mosaicIdentifier"));
                Assert.Equal("3", layer.Dimensions.GetProperty("mosaicVersion"));
            }
            finally { connection.LogOut(); ConnectionSettingsViewModel.SourcePackageChecked = false; }
        }

        // LogOut (J1) sends LOGGED_OUT: the add-in's layers go, the user's own stay.
        [Fact]
        public void LoggedOut_RemovesTheAddInsLayersAndKeepsTheUsers()
        {
            var map = AddInSession.Application.MxDocument.FocusMap;
            // A layer added before login, standing for the user's own layer, which logout must
            // leave in place.
            var own = new FeatureLayerClass { Name = "My parcels" };
            map.AddLayer(own);
            var connection = LogIn(true);
            // A login with a source package adds exactly the base layer and the contents layer.
            Assert.Equal(2, Layers(BaseLayer, SourcePackageLayer).Count);

            connection.LogOut();
            // SourcePackageChecked is static, so it is cleared to keep later logins free of a
            // package.
            ConnectionSettingsViewModel.SourcePackageChecked = false;

            Assert.Empty(Layers(BaseLayer, SourcePackageLayer));
            Assert.Single(Layers("My parcels"));
            // Removes the user's layer so the shared map is left as it was found.
            map.DeleteLayer(own);
        }
    }
}
