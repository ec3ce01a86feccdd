/*
 * Code-behind for the connection settings window. The Government and Commercial radio buttons fill
 * the endpoint box from saved settings and lock it, and Other unlocks it for a custom endpoint.
 * Every password change is copied to ConnectionSettingsViewModel. The window closes on Cancel or
 * when a CLOSE_CONNECTION_SETTINGS message arrives.
 */
using WeltaTo.ImageConnect.ViewModel;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;

namespace WeltaTo.ImageConnect.View
{
    /// <summary>
    /// 
    ///   Configuration for Image Connect connections
    /// 
    /// </summary>
    public partial class ConnectionSettingsView : Window
    {
        Properties.Settings currSettings = Properties.Settings.Default;
        
        public ConnectionSettingsView()
        {
            InitializeComponent();
            // The one ConnectionSettingsViewModel that SimpleIoc holds; the buttons read LogInChecked from it.
            DataContext = new ViewModelLocator().ConnectionSettings;

            // Any string sent with this token closes the window, and the message text is ignored.
            Messenger.Default.Register<string>(this, NotificationTokens.CLOSE_CONNECTION_SETTINGS, (msg) => { this.Close(); });
        }

        /// <summary>
        /// 
        ///   Handle cancel button
        /// 
        /// </summary>
        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// 
        ///   Password changed handler
        /// 
        /// </summary>
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            var box = sender as PasswordBox;
            // Copied on every change, so the view model holds the box's latest text.
            ConnectionSettingsViewModel.Password = box.Password;
        }

        /// <summary>
        /// 
        ///   Government account radio button handler
        /// 
        /// </summary>
        private void radioEvwhsChecked(object sender, RoutedEventArgs e)
        {
            tbSourceEndPoint.Text = currSettings.ServiceEndpointBaseGov;
            tbSourceEndPoint.IsEnabled = false;
            // IsGovernmentAccount is true only for this choice; the other two handlers clear it.
            ConnectionSettingsViewModel.IsGovernmentAccount = true;
        }
        
        /// <summary>
        /// 
        ///   Commercial account radio button handler
        /// 
        /// </summary>
        
        private void radioCommercialChecked(object sender, RoutedEventArgs e)
        {
            tbSourceEndPoint.Text = currSettings.ServiceEndpointBaseCommercial;
            tbSourceEndPoint.IsEnabled = false;
            ConnectionSettingsViewModel.IsGovernmentAccount = false;
        }

        /// <summary>
        /// 
        ///   Other account radio button handler
        /// 
        /// </summary>
        private void radioOtherChecked(object sender, RoutedEventArgs e)
        {
            ConnectionSettingsViewModel.IsGovernmentAccount = false;
            // Unlocks the box but keeps the endpoint text it already shows, so the user starts
            // editing from the last preset.
            tbSourceEndPoint.IsEnabled = true;
        }

    }
}
