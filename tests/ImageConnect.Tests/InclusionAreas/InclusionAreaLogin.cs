using System.Net;
using System.Threading;
using GalaSoft.MvvmLight.Ioc;
using ImageConnect.Tests.AddIn;
using WeltaTo.ImageConnect.Services;
using WeltaTo.ImageConnect.ViewModel;

namespace ImageConnect.Tests.InclusionAreas
{
    // The logged-in state the inclusion-area jobs rest on: the government account's connect id and credentials, and
    // the inclusion-area WFS layer loaded as ConnectionSettingsViewModel.LogIn loads it (LogIn itself needs WPF).
    internal static class InclusionAreaLogin
    {
        public static LayerApplicationService LogIn()
        {
            var application = AddInSession.Application;
            new ViewModelLocator();
            ConnectionSettingsViewModel.ConnectId = AddInSession.GovernmentConnectId;
            ConnectionSettingsViewModel.Credential = new NetworkCredential("gov.analyst", "Gov-Pass-2019");
            SimpleIoc.Default.GetInstance<IGeoServerService>().LoadInclusionAreaLayer(ConnectionSettingsViewModel.ServiceEndpointWFS,
                ConnectionSettingsViewModel.WfsFeatureTypeNamespace, "InclusionArea", ConnectionSettingsViewModel.ConnectId,
                ConnectionSettingsViewModel.Credential, CancellationToken.None).Wait();
            return SimpleIoc.Default.GetInstance<LayerApplicationService>();
        }
    }
}
