using System.Reflection;
using System.Threading;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ImageryServices;
using WeltaTo.ImageConnect.Internal;
using WeltaTo.ImageConnect.Properties;
using WeltaTo.ImageConnect.ViewModel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ImageConnect.Tests.AddIn
{
    // One stand-in ArcMap application with the add-in loaded through its startup object (as the host
    // does), and the imagery service stand-in on 127.0.0.1, shared by every add-in test: the add-in keeps
    // its hook, SimpleIoc and Settings in statics.
    public static class AddInSession
    {
        public const string GovernmentConnectId = "5e8c1a2b-7d4f-4c9e-b3a1-0f2e6d9c8b71";
        public const string CommercialConnectId = "0b3d9f6a-2c1e-4a7b-9e5d-8f4c3b2a1d60";
        public const string VisnavConnectId = "c7a2e4d1-5b3f-4e8a-a6c9-2d1f0e9b8a75";

        static readonly object Gate = new object();
        static MxApplicationClass application;
        static ImageryServer server;

        public static MxApplicationClass Application { get { Start(); return application; } }

        public static ImageryServer Server { get { Start(); return server; } }

        static void Start()
        {
            lock (Gate)
            {
                if (application != null)
                    return;
                server = new ImageryServer();
                server.Start(0, null);
                Settings.Default.ServiceEndpointBase = server.BaseUrl;
                application = new MxApplicationClass();
                new AddInStartupObject().Load(application);
            }
        }

        // For a test that needs the session as a fresh login finds it: other tests leave their layers in the focus map,
        // and LibraryLogin marks the connection view model logged in (its LogInChecked setter would log out through WPF).
        public static void Reset()
        {
            IMap map = Application.MxDocument.FocusMap;
            while (map.LayerCount > 0) map.DeleteLayer(map.Layer[0]);
            typeof(ConnectionSettingsViewModel).GetField("logInChecked", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(new ViewModelLocator().ConnectionSettings, false);
        }
    }
}
