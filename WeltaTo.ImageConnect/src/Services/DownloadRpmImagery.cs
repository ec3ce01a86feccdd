/*
 * Exports RPM polygons into a feature class at a location the user picks and can add the result to
 * ArcMap; it also shows or hides the menu button that starts this export. Download reuses a static
 * dialog model. It opens the chosen workspace from a workspace name, a feature dataset name or a
 * folder path. It then hands the export to the layer service under a progress dialog whose cancel
 * tracker is passed along. A failed export returns without adding a layer, and any exception is
 * shown in an exception dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Geometry;
using System.Windows;
using GalaSoft.MvvmLight.Ioc;
using WeltaTo.ImageConnect.Models;
using WeltaTo.ArcGisUtility;
using WeltaTo.ImageConnect.View;
using WeltaTo.ImageConnect.ViewModel;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.SystemUI;
using System.Text.RegularExpressions;
using System.Reflection;

namespace WeltaTo.ImageConnect.Services
{
  class DownloadRpmImagery
  {
    private static readonly log4net.ILog logger = AddInLogging.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Created once and reused, with ClearSettings on later calls so each run starts from reset
    /// fields.
    /// </summary>
    private static DownloadDialogViewModel model;

    public static void Download()
    {
      LayerApplicationService service = SimpleIoc.Default.GetInstance<LayerApplicationService>();

      if (model == null)
      {
        model = new DownloadDialogViewModel();
        model.Title = "Download RPM polygons";
        model.Instructions = "Output feature class:";
      }
      else
      {
        model.ClearSettings();
      }

      DownloadDialog dialog = DownloadDialog.CreateDialog(model);
      var result = dialog.ShowDialog();
      if (result==false || result == null)
      {
        //dialog has been either canceled or closed via 'X' button
        return;
      }

      logger.Info("Saving RPM polygons to location=" + dialog.Model.SelectedWorkspaceName.NameString + " name=" + dialog.Model.NewFeatureClassName);

      IWorkspace workspace = null;
      IFeatureDataset featureDataset = null;
      IName name = dialog.Model.SelectedWorkspaceName;
      // Set only in the folder-path branch, where it holds the folder opened as a shapefile
      // workspace; the layer-file path for shapefile output is built from it.
      string nameString = null;

      if (name is IWorkspaceName)
      {
        workspace = ((IWorkspace)(name.Open()));
      }
      else if (name is IFeatureDatasetName)
      {
        featureDataset = (IFeatureDataset)name.Open();
        workspace = featureDataset.Workspace;
      }
      else
      {
        nameString = name.NameString;
        nameString = Regex.Replace(nameString, "^file:", "", RegexOptions.IgnoreCase);
        Type shapefileWorkspaceFactoryType = typeof(ESRI.ArcGIS.DataSourcesFile.ShapefileWorkspaceFactoryClass);
        IWorkspaceFactory workspaceFactory = ((IWorkspaceFactory)(Activator.CreateInstance(shapefileWorkspaceFactoryType)));
        workspace = workspaceFactory.OpenFromFile(nameString, 0);
      }

      IProgressDialog2 progressDialog = null;
      try
      {
        // The cancel tracker links the dialog's cancel button to the export, which receives it as
        // its last argument.
        ITrackCancel trackCancel = new CancelTrackerClass();
        IProgressDialogFactory progressDialogFactory = new ProgressDialogFactoryClass();
        progressDialog = (IProgressDialog2)(progressDialogFactory.Create(trackCancel, ArcMap.Application.hWnd));
        progressDialog.Description = "Saving RPM polygons...";
        progressDialog.Title = "Downloading";
        progressDialog.CancelEnabled = true;
        progressDialog.Animation = esriProgressAnimationTypes.esriProgressSpiral;
        IStepProgressor stepProgressor = (IStepProgressor)(progressDialog);
        // Hiding the step progressor leaves only the description and the spiral animation visible.
        stepProgressor.Hide();

        bool success = service.ExportRpmPolygonsLayer(workspace, featureDataset, dialog.Model.NewFeatureClassName, trackCancel);
        // A false result ends the method without a message; the finally block still hides the
        // progress dialog.
        if (!success)
        {
          return;
        }

        if (model.DisplayInArcMap)
        {
          // load the layer file into ArcMap from given folder
          if (ArcGisUtility.Utility.WorkspaceIsShapefileWorkspace(workspace))
          {
            IFeatureWorkspace featureWorkspace = ((IFeatureWorkspace)(workspace));
            IFeatureClass featureClass = featureWorkspace.OpenFeatureClass(model.NewFeatureClassName);
            IDataset dataset = ((IDataset)(featureClass));
            // The layer file is looked for in the output folder, named after the dataset; for
            // example, a class named Rpm gives Rpm.lyr.
            string lyrFileName = System.IO.Path.Combine(nameString, dataset.Name + ".lyr");
            ILayerFile layerFile = new LayerFileClass();
            layerFile.Open(lyrFileName);
            ArcMap.Document.AddLayer(layerFile.Layer);
            // The layer is added to the document before the file is closed.
            layerFile.Close();
          }
          else
          {
            IFeatureWorkspace featureWorkspace = ((IFeatureWorkspace)(workspace));
            IFeatureClass featureClass = featureWorkspace.OpenFeatureClass(model.NewFeatureClassName);
            IFeatureLayer ftrLayer = new FeatureLayerClass();
            ftrLayer.FeatureClass = featureClass;
            ftrLayer.Name = model.NewFeatureClassName;

            IGeoFeatureLayer layer = ((IGeoFeatureLayer)(ftrLayer));
            // choose a bright random color for the layer
            List<System.Drawing.Color> colors = ArcGisUtility.Utility.GenerateBrightColors();
            Random rand = new Random();
            System.Drawing.Color randomColor = colors[rand.Next(colors.Count)];
            // The outline here is drawn 2.0 wide.
            layer.Renderer = ((IFeatureRenderer)(ArcGisUtility.Utility.CreateOutlineRenderer(randomColor.R, randomColor.G, randomColor.B, 2.0)));

            ArcMap.Document.AddLayer((ILayer)ftrLayer);
          }
        }
      }
      catch (Exception ex)
      {
        ExceptionDialog.DisplayDialog("Exception while exporting RPM polygons:  " + ex.Message, ex);
        return;
      }
      finally
      {
        // Runs on success, early return and exception alike, so a created dialog is hidden on
        // every exit.
        if (progressDialog!=null)
        {
          progressDialog.HideDialog();
        }
      }
    }

    /// <summary>
    /// Looks up the ImageConnect_Menu command bar and returns unchanged if it is absent. The button
    /// is deleted only when hiding and present, and appended only when showing and absent, so
    /// repeated calls with the same value change nothing.
    /// </summary>
    public static void DisplayDownloadRpmMenu(bool visible)
    {
      IDocument document = ArcMap.Document as IDocument;
      UID uid = new UIDClass();
      uid.Value = "ImageConnect_Menu";
      ICommandItem item = document.CommandBars.Find(uid, false, false);
      ICommandBar cmdBar = item as ICommandBar;
      if (cmdBar == null)
      {
        return;
      }
      UID buttonId = new UIDClass();
      buttonId.Value = "WeltaTo_ImageConnect_ButtonDownloadRpm";
      ICommandItem myItem = cmdBar.Find(buttonId, false);

      if (!visible && myItem != null)
      {
        myItem.Delete();
      }
      else if (visible && myItem == null)
      {
        cmdBar.Add(buttonId);
      }
    }
  }
}
