using System.Net;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geometry;
using GalaSoft.MvvmLight.Ioc;
using ImageConnect.Tests.AddIn;
using WeltaTo.ImageConnect.Properties;
using WeltaTo.ImageConnect.Services;
using WeltaTo.ImageConnect.ViewModel;

namespace ImageConnect.Tests.Browse
{
    // A login without the WPF dialog, along ConnectionSettingsViewModel.LogIn's path: the account in the settings that
    // ConnectionSettingsViewModel reads, then the WFS and WMTS services that SimpleIoc holds connected to the stand-in server.
    static class BrowseLogin
    {
        public const string GovernmentUser = "gov.analyst", GovernmentPassword = "Gov-Pass-2019";
        public const string VisnavUser = "com.user", VisnavPassword = "Com-Pass-7";

        public static LayerApplicationService LogIn(string connectId, string user = null, string password = null)
        {
            Settings.Default.ServiceEndpointBase = AddInSession.Server.BaseUrl;
            Settings.Default.ConnectId = connectId;
            Settings.Default.Username = user;
            Settings.Default.EnableCredentialsChecked = user != null;
            Settings.Default.SourcePackageChecked = false;
            ConnectionSettingsViewModel.Password = password;
            ConnectionSettingsViewModel.IsGovernmentAccount = false;
            new ViewModelLocator();
            var credential = user == null ? null : new NetworkCredential(user, password);
            ((OGCService)SimpleIoc.Default.GetInstance<IOGCWFSService>()).ConnectAsync(ConnectionSettingsViewModel.ServiceEndpointWFS, connectId, credential).Wait();
            ((OGCService)SimpleIoc.Default.GetInstance<IOGCWMTSService>()).ConnectAsync(ConnectionSettingsViewModel.ServiceEndpointWMTS, connectId, credential).Wait();
            return SimpleIoc.Default.GetInstance<LayerApplicationService>();
        }

        // A longitude/latitude box (EPSG:4326), as UpdateTheMap projects the map extent for its queries.
        public static IEnvelope Box(double xmin, double ymin, double xmax, double ymax)
        {
            return new EnvelopeClass { XMin = xmin, YMin = ymin, XMax = xmax, YMax = ymax, SpatialReference = new SpatialReferenceEnvironmentClass().CreateGeographicCoordinateSystem(4326) };
        }

        // Shows the box in the focus map, kept in Web Mercator as after a login.
        public static IMap ZoomTo(IEnvelope box)
        {
            var map = AddInSession.Application.MxDocument.FocusMap;
            map.SpatialReference = new SpatialReferenceEnvironmentClass().CreateSpatialReference(3857);
            box.Project(map.SpatialReference);
            ((IActiveView)map).Extent = box;
            return map;
        }
    }
}
