/*
 * Runs the inclusion-area download from start to finish. It fetches inclusion-area items with a
 * 15-second time limit and collects their distinct, non-empty project ids. Then it shows a dialog
 * backed by a view model that is kept in a static field and reused between calls. It opens the
 * chosen workspace, feature dataset or shapefile folder and removes any feature class with the
 * chosen name. Finally it fetches the features matching the connect id and the chosen project id
 * into a new feature class, which is either added to the focus map or reported in a message box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;
using WeltaTo.ImageConnect.View;
using WeltaTo.ImageConnect.ViewModel;
using WeltaTo.OGCUtility.OGC;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using GalaSoft.MvvmLight.Ioc;
using log4net;
using OGC = WeltaTo.OGCUtility.OGC;

namespace WeltaTo.ImageConnect.Services
{
    public class DownloadInclusionAreas
    {
        private static readonly ILog logger = AddInLogging.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // We don't want this taking forever -- set a timeout
        private static readonly TimeSpan WfsTimeout = new TimeSpan(0, 0, 15);

        /// <summary>
        /// Kept across calls, so dialog choices that ClearSettings does not reset, such as
        /// DisplayInArcMap and SelectedProjectIndex, carry over to the next download.
        /// </summary>
        private static DownloadInclusionAreasViewModel model;

        public static async Task Download()
        {
            var layerApplicationService = SimpleIoc.Default.GetInstance<LayerApplicationService>();

            // Fetch the inclusion areas to get the distinct project-ids relevant to this connect-id
            var getProjectIdsCancelSource = new CancellationTokenSource();
            
            // The delay finishes after WfsTimeout, so whichever of the two tasks completes first
            // decides whether the download goes on.
            var timeoutTask = TaskEx.Delay(WfsTimeout, getProjectIdsCancelSource.Token);
            var getProjectIdTask = layerApplicationService.FetchInclusionAreaItems(null, false,
                getProjectIdsCancelSource.Token);
            
            // Race the getProjectIds task against the timeout task
            if (await TaskEx.WhenAny(getProjectIdTask, timeoutTask) == timeoutTask)
            {
                // We timed out before the XML was returned.
                MessageBox.Show("WFS request for inclusion area project values timed out" , "Error");
                return;
            }

            // The fetch task has already completed here, so Result does not block; if the fetch
            // faulted, Result throws an AggregateException out of this method.
            var result = getProjectIdTask.Result;
            var projectIdElements = result.Descendants(OGC.Namespaces.DgNs + "project_id");
            var projectIds = projectIdElements.Select(e => e.Value).ToList();
            // Example: "B", "a", "", "A" loses the empty value, then "A" as a case-insensitive
            // duplicate of the first-seen "a", and sorts to "a", "B".
            var projectIdsToUse = projectIds.Where(projectId => !string.IsNullOrEmpty(projectId)).Distinct(StringComparer.CurrentCultureIgnoreCase).OrderBy(projectId => projectId).ToList();

            if (projectIdsToUse.Count == 0)
            {
                MessageBox.Show("There are no inclusion areas defined for your connect ID.", "Error");
                return;
            }

            // The first call builds the model; later calls refill the same instance with the new
            // project list.
            if (model == null)
            {
                model = new DownloadInclusionAreasViewModel(projectIdsToUse);
            }
            else
            {
                model.ClearSettings();
                model.ProjectIds.Clear();
                model.ProjectIds.AddRange(projectIdsToUse);
            }

            var projectDialog = DownloadInclusionAreaDialog.CreateDialog(model);
            var result1 = projectDialog.ShowDialog();

            if (!(result1 ?? false))
            {
                // user cancelled
                return;
            }

            logger.Info($"Saving inclusion areas to location={projectDialog.Model.SelectedWorkspaceName.NameString} name={projectDialog.Model.NewFeatureClassName}");

            // SelectedProjectIndex indexes the sorted, deduplicated list built above.
            var projectId = projectDialog.Model.ProjectIds[projectDialog.Model.SelectedProjectIndex];
            
            logger.Info($"Saving project ID {projectId}");

            IWorkspace pWorkspace = null;
            IFeatureDataset pFeatDataset = null;

            IName workspaceName = projectDialog.Model.SelectedWorkspaceName;
            // The dialog can return three kinds of location, and the order of these checks picks
            // how each is opened.
            if (workspaceName is IWorkspaceName)
            {
                pWorkspace = (IWorkspace)workspaceName.Open();
            }
            else if (workspaceName is IFeatureDatasetName)
            {
                // Opening a feature dataset also yields its workspace, and pFeatDataset stays
                // non-null so the output is created inside that dataset.
                pFeatDataset = (IFeatureDataset)workspaceName.Open();
                pWorkspace = pFeatDataset.Workspace;
            }
            else
            {
                // This is a shapefile -- convert to file
                var sName = workspaceName.NameString;
                // Removes a leading "file:" prefix in any letter case, so "FILE:folder" becomes
                // "folder" before the shapefile factory opens it.
                sName = Regex.Replace(sName, "^file:", "", RegexOptions.IgnoreCase);
                var t = typeof(ESRI.ArcGIS.DataSourcesFile.ShapefileWorkspaceFactoryClass);
                var workspaceFactory = (IWorkspaceFactory)Activator.CreateInstance(t);
                pWorkspace = workspaceFactory.OpenFromFile(sName, 0);
            }

            var pFeatureWorkspace = pWorkspace as IFeatureWorkspace;
            var pWorkspace2 = (IWorkspace2)pWorkspace;
            // See if the feature class exists, and if so, delete it.
            if (pWorkspace2.get_NameExists(esriDatasetType.esriDTFeatureClass, projectDialog.Model.NewFeatureClassName))
            {
                try
                {
                    var pDataset = (IDataset)pFeatureWorkspace.OpenFeatureClass(projectDialog.Model.NewFeatureClassName);
                    pDataset.Delete();
                }
                catch (Exception)
                {
                    MessageBox.Show($"Could not delete existing feature class:  {projectDialog.Model.NewFeatureClassName}", "Error");
                    return;
                }
            }

            // Both conditions must match; the project id is compared without case, in line with
            // how the ids were deduplicated above.
            var filter = new OGC.Filter
            {
                FilterClause = new And
                {
                    FilterClauses = new List<FilterClause>
                    {
                        new PropertyIsEqualTo
                        {
                            ValueReference = "dg:connect_id",
                            Literal = ConnectionSettingsViewModel.ConnectId
                        },
                        new PropertyIsEqualTo
                        {
                            ValueReference = "dg:project_id",
                            Literal = projectId,
                            MatchCase = false
                        }
                    }
                }
            };

            // pFeatDataset is null unless a feature dataset was chosen, in which case the new
            // class is written into the workspace directly.
            IFeatureClass outFeatureClass = await layerApplicationService.FetchInclusionAreaItemsToFeatureClass(
                pFeatureWorkspace, pFeatDataset, projectDialog.Model.NewFeatureClassName, filter);

            // If we're displaying the feature class in ArcMap, add it to the map.  If we're not
            // displaying it in ArcMap, put up a MessageBox indicating we're done.
            if (projectDialog.Model.DisplayInArcMap)
            {
                // Add it to the map.
                var layer = new FeatureLayerClass();
                layer.FeatureClass = outFeatureClass;
                // The layer shown in the map uses the same name as the feature class just written.
                layer.Name = projectDialog.Model.NewFeatureClassName;

                ArcMap.Document.FocusMap.AddLayer(layer);
            }
            else
            {
                MessageBox.Show("Features successfully downloaded.", "Message");
            }
        }
    }
}
