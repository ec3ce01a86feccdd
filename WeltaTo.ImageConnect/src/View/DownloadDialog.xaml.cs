/*
 * Code-behind for a modal download dialog whose view model is supplied through CreateDialog. The
 * user picks a target feature class in an ArcCatalog save dialog; the chosen workspace and name
 * are written to the view model, and Download becomes enabled.
 */
using WeltaTo.ImageConnect.ViewModel;
using System.Windows;
using System.Windows.Controls;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.CatalogUI;
using System.Windows.Interop;

namespace WeltaTo.ImageConnect.View
{
    /// <summary>
    /// Interaction logic for DownloadDialog.xaml
    /// </summary>
    public partial class DownloadDialog : Window
    {
        public DownloadDialogViewModel Model { get; private set; }

        public DownloadDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Use this instead of the constructor: it sets both Model, which the click handlers write
        /// to, and DataContext for the bindings.
        /// </summary>
        public static DownloadDialog CreateDialog(DownloadDialogViewModel model)
        {
            return new DownloadDialog() { Model = model, DataContext = model };
        }

        private void btnOpenFeatureClass_Click(object sender, RoutedEventArgs e)
        {
            IGxDialog gxDialog = new GxDialogClass();
            IGxObjectFilterCollection ofc = (IGxObjectFilterCollection)gxDialog;
            ofc.AddFilter(new GxFilterFeatureClassesClass(), true);
            var wih = new WindowInteropHelper(this);
            // A cancelled save dialog returns false, leaving the text box, the model and the
            // Download button unchanged.
            if (gxDialog.DoModalSave((int)wih.Handle))
            {
                txtFeatureClass.Text = gxDialog.FinalLocation.FullName + "\\" + gxDialog.Name;
                Model.SelectedWorkspaceName = gxDialog.FinalLocation.InternalObjectName;
                Model.NewFeatureClassName = gxDialog.Name;
                btnDownload.IsEnabled = true;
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
    }
}
