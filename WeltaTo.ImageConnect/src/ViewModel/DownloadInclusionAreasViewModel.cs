/*
 * Holds the download dialog's state: the offered project ids, the selected index, the target
 * location and class name, and whether to add the result to the map.
 */
using ESRI.ArcGIS.esriSystem;
using System.Collections.Generic;

namespace WeltaTo.ImageConnect.ViewModel
{
    public class DownloadInclusionAreasViewModel
    {
        public DownloadInclusionAreasViewModel(IEnumerable<string> projectIds)
        {
            // New models add the result to the map unless the user turns it off.
            this.DisplayInArcMap = true;
            this.ProjectIds = new List<string>(projectIds);
        }

        public bool DisplayInArcMap { get; set; }

        public IName SelectedWorkspaceName { get; set; }

        public string NewFeatureClassName { get; set; }

        public List<string> ProjectIds { get; private set; }

        public int SelectedProjectIndex { get; set; }

        public void ClearSettings()
        {
            SelectedWorkspaceName = null;
            NewFeatureClassName = null;
        }
    }
}
