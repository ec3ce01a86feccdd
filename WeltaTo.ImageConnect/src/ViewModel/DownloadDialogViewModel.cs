/*
 * Holds the settings for the RPM polygon download dialog: the output workspace and feature class
 * name, whether to show the result, and the dialog text.
 */
using ESRI.ArcGIS.esriSystem;

namespace WeltaTo.ImageConnect.ViewModel
{
    public class DownloadDialogViewModel
    {
        public bool DisplayInArcMap { get; set; }               // Display the result in ArcMap (true)
        public IName SelectedWorkspaceName { get; set; }        // Name of the selected shapefile workspace
        public string NewFeatureClassName { get; set; }         // Output shapefile name

        public string Title { get; set; }
        public string Instructions { get; set; }

        public DownloadDialogViewModel()
        {
            DisplayInArcMap = true;
            Title = "Download RPM polygons";
            Instructions = "Output feature class:";
        }

        /// <summary>
        /// Resets only the output choice, so DisplayInArcMap, Title and Instructions keep their
        /// current values.
        /// </summary>
        public void ClearSettings()
        {
             SelectedWorkspaceName = null;
             NewFeatureClassName = null;
        }
    }
}
