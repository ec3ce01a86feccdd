using System;
using System.Linq;
using System.Threading;
using ESRI.ArcGIS.Carto;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using ImageConnect.Tests.AddIn;
using WeltaTo.ImageConnect;
using WeltaTo.ImageConnect.Services;
using WeltaTo.ImageConnect.ViewModel;
using WeltaTo.ImageConnect.Properties;
using Xunit;
using Xunit.Abstractions;

namespace ImageConnect.Tests.Login
{
    public class Explore
    {
        readonly ITestOutputHelper o;
        public Explore(ITestOutputHelper o) { this.o = o; }

        [Fact]
        public void Probe()
        {
            var app = AddInSession.Application;
            new ViewModelLocator();
            var vm = SimpleIoc.Default.GetInstance<ConnectionSettingsViewModel>();
            Settings.Default.ConnectId = AddInSession.CommercialConnectId;
            try { vm.LogInChecked = true; o.WriteLine("LogInChecked ok " + vm.LogInChecked); }
            catch (Exception e) { o.WriteLine("LogInChecked: " + e); }
            try { vm.LogIn(); o.WriteLine("LogIn ok"); }
            catch (Exception e) { o.WriteLine("LogIn: " + e); }
            var wfs = SimpleIoc.Default.GetInstance<IOGCWFSService>();
            ((OGCWFSService)wfs).ConnectAsync(ConnectionSettingsViewModel.ServiceEndpointWFS, AddInSession.CommercialConnectId, null).Wait();
            var las = SimpleIoc.Default.GetInstance<LayerApplicationService>();
            try
            {
                Messenger.Default.Send(new NotificationMessage<System.Windows.Threading.Dispatcher>(System.Windows.Threading.Dispatcher.CurrentDispatcher, ""), NotificationTokens.LOGGED_IN);
                o.WriteLine("LOGGED_IN ok");
            }
            catch (Exception e) { o.WriteLine("LOGGED_IN: " + e); }
            var map = app.MxDocument.FocusMap;
            for (int i = 0; i < map.LayerCount; i++) o.WriteLine("layer " + map.Layer[i].Name);
        }
    }
}
