using System.Net;
using System.Reflection;
using GalaSoft.MvvmLight.Ioc;
using ImageConnect.Tests.AddIn;
using WeltaTo.ImageConnect.Services;
using WeltaTo.ImageConnect.ViewModel;

namespace ImageConnect.Tests.MyLibrary
{
    // The logged-in state the library needs, set directly (the log-in dialog is WPF): the account in
    // ConnectionSettingsViewModel, the endpoint in Settings (AddInSession), the connection view model
    // marked logged in, and the library service and My Library told of the login, as OnLoginSuccess does.
    static class LibraryLogin
    {
        public const string User = "gov.analyst", Password = "Gov-Pass-2019";

        public static RestSharpLibraryService LogIn(string connectId = AddInSession.GovernmentConnectId)
        {
            var application = AddInSession.Application;
            ConnectionSettingsViewModel.ConnectId = connectId;
            ConnectionSettingsViewModel.EnableCredentialsChecked = true;
            ConnectionSettingsViewModel.Username = User;
            ConnectionSettingsViewModel.Password = Password;
            ConnectionSettingsViewModel.Credential = new NetworkCredential(User, Password);
            var connection = new ViewModelLocator().ConnectionSettings;
            typeof(ConnectionSettingsViewModel).GetField("logInChecked", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(connection, true);
            var service = (RestSharpLibraryService)SimpleIoc.Default.GetInstance<ILibraryService>();
            service.OnLoggedIn();
            SimpleIoc.Default.GetInstance<ShowMyLibraryItemsViewModel>().OnLoggedIn();
            return service;
        }
    }
}
