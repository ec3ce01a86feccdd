/*
 * Shows a download's progress in a WPF window bound to a DownloadProgressViewModel. The
 * constructor makes that model the DataContext, and the buttons inherit it. The Open Folder and
 * Cancel handlers read the model back from the clicked control's DataContext instead of keeping a
 * field. Open Folder asks Explorer to show the downloaded file. Cancel marks the model as
 * cancelled before closing, and OK just closes.
 */
using System.Windows;
using GalaSoft.MvvmLight.Command;
using WeltaTo.ImageConnect.ViewModel;
using WeltaTo.ImageConnect.Properties;
using System.Windows.Controls;
using System.Diagnostics;

namespace WeltaTo.ImageConnect.View
{
    /// <summary>
    /// Interaction logic for DownloadProgressView.xaml
    /// </summary>
    public partial class DownloadProgressView : Window
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadProgressView"/> class.
        /// </summary>
        /// <param name="model">The model.</param>
        public DownloadProgressView(DownloadProgressViewModel model)
        {
            InitializeComponent();
            // Setting the model here is what lets the button handlers below recover it from their
            // sender's DataContext.
            this.DataContext = model;
        }

        /// <summary>
        /// Handles the Click event of the BtnOpenFolder control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void btnOpenFolder_Click(object sender, RoutedEventArgs e)
        {
            var control = (FrameworkElement)sender;
            // The "as" cast gives null when the control's DataContext is not a
            // DownloadProgressViewModel, and then the click does nothing.
            var dataContext = control.DataContext as DownloadProgressViewModel;
            if (dataContext != null)
            {
                // The "/select," switch followed by a path opens the containing folder with that
                // file highlighted.
                Process.Start("explorer.exe", "/select,\"" + dataContext.DownloadFilename + "\"");
            }
        }

        /// <summary>
        /// Handles the Click event of the BtnOk control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Handles the Click event of the BtnCancel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            var control = (FrameworkElement)sender;
            var dataContext = control.DataContext as DownloadProgressViewModel;
            if (dataContext != null)
            {
                // The flag is set on the shared model before Close, so anything that still holds
                // the model after the window closes can see that the user cancelled.
                dataContext.WasCancelled = true;
            }
            Close();
        }
    }
}
