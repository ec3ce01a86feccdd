/*
 * A WPF dialog in which the user picks a project id from a combo box.
 */
using WeltaTo.ImageConnect.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace WeltaTo.ImageConnect.View
{
    /// <summary>
    /// Interaction logic for InclusionAreaProjectIdDialog.xaml: the user picks the project whose inclusion areas are shown.
    /// </summary>
    public partial class InclusionAreaProjectIdDialog : Window
    {
        public InclusionAreaProjectIdDialogViewModel Model { get; private set; }

        public InclusionAreaProjectIdDialog()
        {
            InitializeComponent();
        }

        public static InclusionAreaProjectIdDialog CreateDialog(InclusionAreaProjectIdDialogViewModel model)
        {
            var dialog = new InclusionAreaProjectIdDialog() { Model = model, DataContext = model };
            // Owned by the ArcMap main window, so it stays in front of ArcMap.
            new WindowInteropHelper(dialog).Owner = new System.IntPtr(ArcMap.Application.hWnd);
            return dialog;
        }

        private void SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The view model's SelectionMade is true only while an item is selected.
            Model.SelectionMade = (cbxProjectId.SelectedItem != null);
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog, which returns this
            // value.
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
