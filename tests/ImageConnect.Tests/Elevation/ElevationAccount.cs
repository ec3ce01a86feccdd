using System;
using System.Diagnostics;
using System.Threading;
using WeltaTo.ImageConnect.Properties;
using WeltaTo.ImageConnect.ViewModel;

namespace ImageConnect.Tests.Elevation
{
    // The account and endpoint that DemLayerService reads (ConnectionSettingsViewModel over Settings), as a login leaves them.
    static class ElevationAccount
    {
        public static void Use(string connectId, string username, string password, string endpoint)
        {
            Settings.Default.ConnectId = connectId;
            Settings.Default.Username = username;
            Settings.Default.EnableCredentialsChecked = username != null;
            Settings.Default.ServiceEndpointBase = endpoint;
            ConnectionSettingsViewModel.Password = password;
        }

        // The condition's last answer: MouseAt's condition moves the mouse, and a second move may find the next tile loading.
        public static bool WaitFor(Func<bool> condition)
        {
            var clock = Stopwatch.StartNew();
            bool met;
            while (!(met = condition()) && clock.Elapsed < TimeSpan.FromSeconds(30))
                Thread.Sleep(50);
            return met;
        }
    }
}
