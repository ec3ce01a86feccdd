using System.Windows;

namespace WeltaTo.ImageConnect.View
{
    /// <summary>
    /// Interaction logic for AddToLibrarySuccess.xaml
    /// </summary>
    public partial class AddToLibrarySuccessWindow : Window
    {
        ViewModel.ShowMyLibraryItemsViewModel libVM = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<
            ViewModel.ShowMyLibraryItemsViewModel>();
        /// <summary>
        /// Initializes a new instance of the <see cref="AddToLibrarySuccessWindow"/> class.
        /// </summary>
        public AddToLibrarySuccessWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Loads the new request up in the library
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GoToLib_Btn_Click(object sender, RoutedEventArgs e)
        {
            //close window
            Close();

            // reload data
            libVM.UpdateAllLibraryResponse();

            //show library
            AddInEnvironment.OpenShowMyLibraryItemsWindow();
        }

        /// <summary>
        /// Closes this window
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Close_Btn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
