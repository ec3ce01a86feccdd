/*
 * Code-behind for a window holding a web browser; it sets the public UserClosed flag so other code
 * can tell the window has been closed.
 */
using System.Windows;
using System.Windows.Controls;
using log4net;
using GalaSoft.MvvmLight;
using System.Net.Http;
using WeltaTo.ImageConnect.Models;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;

namespace WeltaTo.ImageConnect.View
{
    /// <summary>
    /// Interaction logic for GettingStartedView.xaml
    /// </summary>
    public partial class GettingStartedView : Window
    {
        // Set once the window has been closed
        public bool UserClosed = false;
   
        public GettingStartedView()
        {
            this.InitializeComponent();
        }
        /// <summary>
        /// Runs on the Closed event, so UserClosed becomes true only after the window is gone and
        /// never resets.
        /// </summary>
        private void Window_Closed(object sender, System.EventArgs e)
        {
            this.UserClosed = true;
        }

    }
}
