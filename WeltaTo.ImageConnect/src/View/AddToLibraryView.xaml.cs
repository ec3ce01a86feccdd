/*
 * Dialog for adding imagery to a library. It opens with keyboard focus in the name box, and both
 * of its buttons only close the window.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace WeltaTo.ImageConnect.View
{
    using WeltaTo.ImageConnect.ViewModel;
    using GalaSoft.MvvmLight;
    using WeltaTo.ImageConnect.Properties;
    
    using log4net;

    public partial class AddToLibraryView : System.Windows.Window
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public AddToLibraryView()
        {
            InitializeComponent();
            this.txtBoxName.Focus();
            // Selecting zero characters from position 0 leaves the caret at the start without
            // highlighting any prefilled text.
            this.txtBoxName.Select(0,0);
        }
        /// <summary>
        /// Cancel click event.
        /// </summary>
        private void Cancel_Btn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// The name decides whether AddToLibraryCommand can run; its RelayCommand does not follow
        /// CommandManager, so the Add button asks again each time the name reaches the view model.
        /// </summary>
        private void txtBoxName_SourceUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            ((AddtoLibraryViewModel)DataContext).AddToLibraryCommand.RaiseCanExecuteChanged();
        }
        /// <summary>
        /// AddtoLib Button click.
        /// </summary>
        private void AddtoLib_Btn_Click(object sender, RoutedEventArgs e)
        {
            // Closes exactly as Cancel does; this handler takes no other action.
            this.Close();
        }
    }
}
