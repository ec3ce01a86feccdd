/*
 * Code-behind for a modal dialog that downloads inclusion areas into a new feature class.
 * CreateDialog attaches the view model, and the ArcCatalog save dialog writes the chosen workspace
 * and name into it. Download is enabled only once both a target and a project id are chosen.
 * Download and Cancel close the dialog through DialogResult.
 */
using WeltaTo.ImageConnect.ViewModel;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.CatalogUI;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace WeltaTo.ImageConnect.View
{
    /// <summary>
    /// Interaction logic for DownloadInclusionAreaDialog.xaml
    /// </summary>
    public partial class DownloadInclusionAreaDialog : Window
    {
        public DownloadInclusionAreasViewModel Model { get; private set; }

        public DownloadInclusionAreaDialog()
        {
            InitializeComponent();
        }

        public static DownloadInclusionAreaDialog CreateDialog(DownloadInclusionAreasViewModel model)
        {
            return new DownloadInclusionAreaDialog() { Model = model, DataContext = model };
        }

        private void btnOpenFeatureClass_Click(object sender, RoutedEventArgs e)
        {
            IGxDialog gxDialog = new GxDialogClass();
            IGxObjectFilterCollection ofc = (IGxObjectFilterCollection)gxDialog;
            ofc.AddFilter(new GxFilterFeatureClassesClass(), true);
            var wih = new WindowInteropHelper(this);
            if (gxDialog.DoModalSave((int)wih.Handle))
            {
                txtFeatureClass.Text = gxDialog.FinalLocation.FullName + "\\" + gxDialog.Name;
                Model.SelectedWorkspaceName = gxDialog.FinalLocation.InternalObjectName;
                Model.NewFeatureClassName = gxDialog.Name;
                // Re-checks instead of enabling outright, because a project id may still be
                // missing.
                UpdateDialogButtons();
            }
        }

        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateDialogButtons();
        }

        private void UpdateDialogButtons()
        {
            // Example: picking a workspace with no project selected leaves Download disabled;
            // selecting a project afterwards fires SelectionChanged and enables it.
            btnDownload.IsEnabled = (cbxProjectId.SelectedItem != null) && (Model.SelectedWorkspaceName != null);
        }
    }
}
