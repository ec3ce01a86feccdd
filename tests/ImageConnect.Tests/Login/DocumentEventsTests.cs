using System.IO;
using System.Reflection;
using ESRI.ArcGIS.Carto;
using ImageConnect.Tests.AddIn;
using WeltaTo.ImageConnect;
using WeltaTo.ImageConnect.ViewModel;
using WeltaTo.ImageConnect.WmsDem;
using Xunit;

namespace ImageConnect.Tests.Login
{
    // J3: while logged in the document's events are followed (WireDocEvents, called by LogIn, whose own path needs
    // WPF dialogs); closing the document deletes the tile and elevation caches. LogOut stops following them.
    public class DocumentEventsTests
    {
        // Closing the document logs out through LogInChecked (WPF) if an earlier test left the view model marked logged in.
        public DocumentEventsTests() { AddInSession.Reset(); }

        [Fact]
        public void ClosingTheDocumentDeletesTheCachesUntilLoggedOut()
        {
            var document = AddInSession.Application.MxDocument;
            var connection = new ViewModelLocator().ConnectionSettings;
            ArcMapTileCache.InitCachePath();
            new DemCache(null, AddInSession.CommercialConnectId, 1, "http://127.0.0.1:1").Stop();
            string tiles = ArcMapTileCache.MapCacheFolder, dem = Path.Combine(Path.GetDirectoryName(new MapCookerClass().Path), "DGDemCache", "0231");
            typeof(ConnectionSettingsViewModel).GetMethod("WireDocEvents", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(connection, null);
            Directory.CreateDirectory(tiles);
            Directory.CreateDirectory(dem);

            document.CloseDocument();

            Assert.False(Directory.Exists(tiles));
            Assert.False(Directory.Exists(dem));
            connection.LogOut();
            Directory.CreateDirectory(tiles);
            Directory.CreateDirectory(dem);

            document.CloseDocument();

            Assert.True(Directory.Exists(tiles));
            Assert.True(Directory.Exists(dem));
        }
    }
}
