using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;
using WeltaTo.ImageConnect.View;
using WeltaTo.ImageConnect.ViewModel;
using WeltaTo.OGCUtility.OGC;
using GalaSoft.MvvmLight.Ioc;

namespace WeltaTo.ImageConnect.Services
{
    public class ShowInclusionAreas 
    {
        public static async Task Show()
        {
            var layerService = SimpleIoc.Default.GetInstance<LayerApplicationService>();
            var catalogModel = SimpleIoc.Default.GetInstance<CatalogItemsViewModel>();

            // Time out if the WFS request hasn't returned by this time
            string errorMessage = "WFS request for inclusion area project values timed out";
            string errorMessageTitle = "Error";

            // Create a cancellation token source to get a timeout token that can cancel an asynchronous WFS request
            var cts = new System.Threading.CancellationTokenSource();
            var timeout = Task.Delay(WfsTimeout, cts.Token);        // timeout when time is up, or upon cancellation

            // Get the WFS request task and wrap it with a timeout
            var inclusionAreaTask = layerService.FetchInclusionAreaItems(null, false, cts.Token);

            var completedTask = await Task.WhenAny(inclusionAreaTask, timeout);
            if (completedTask == timeout)
            {
                cts.Cancel();
                MessageBox.Show(errorMessage, errorMessageTitle);
                return;
            }

            // Request has returned from WFS as we still have time
            XElement wfsResult = inclusionAreaTask.Result;

            // Get the project ids from the WFS response
            var projectIds = wfsResult
                .Descendants(Namespaces.DgNs + "project_id")
                .Select(e => e.Value)
                .ToList();

            // Remove duplicates
            var distinctIds = projectIds
                .Where(projectId => !String.IsNullOrEmpty(projectId))
                .Distinct(StringComparer.CurrentCultureIgnoreCase);     // case-insensitive unique

            // Alphabetize for display
            var tmp = distinctIds.OrderBy(projectId => projectId).ToList();

            // Make a dialog model 
            model = new InclusionAreaProjectIdDialogViewModel(tmp);

            // Create the dialog
            InclusionAreaProjectIdDialog dialog = InclusionAreaProjectIdDialog.CreateDialog(model);

            // Allow the user to choose which project id to visualize
            if (dialog.ShowDialog() == true)
            {
                string projectId = model.ProjectId.Trim();

                // Add a layer to the catalog items layer group
                catalogModel.AddInclusionAreaLayer(projectId);
            }
        }

        public const string InclusionAreaFeatureTypeName = "InclusionArea";
        public static readonly TimeSpan WfsTimeout = new TimeSpan(0,0,15);  // 15 seconds

        private static InclusionAreaProjectIdDialogViewModel model;
    }
}
