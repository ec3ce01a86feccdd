/*
 * Lets the user download the footprints of default imagery that cover the selected polygons into a
 * new feature class. Download first unions the selected polygons through UnionSelectedPolygons,
 * asks for an output location through a reusable dialog model, and opens the matching workspace.
 * It then queries the layer service for all catalog items and for default catalog items over the
 * area's envelope, both at once, with a 30-second limit. Items that appear in both responses, are
 * not DEM and touch the area are written out. They can also be added to the focus map as an
 * outline layer.
 */
using WeltaTo.ArcGisUtility;
using WeltaTo.ImageConnect;
using WeltaTo.ImageConnect.Models;
using WeltaTo.ImageConnect.View;
using WeltaTo.ImageConnect.ViewModel;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.SystemUI;
using ESRI.ArcGIS.esriSystem;
using GalaSoft.MvvmLight.Ioc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Reflection;

namespace WeltaTo.ImageConnect.Services
{
  public class DownloadDefaultImagery
  {
    private static readonly log4net.ILog logger = AddInLogging.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Kept across calls so the dialog reopens on the same view model; later calls reset it with
    /// ClearSettings instead of building a new one.
    /// </summary>
    private static DownloadDialogViewModel model;

    public static async Task Download()
    {
      var service = SimpleIoc.Default.GetInstance<LayerApplicationService>();

      // Get the selected polygon
      var sketchGeometry = UnionSelectedPolygons(ArcMap.Document.FocusMap);
      // Null means no selected feature had a polygon shape, so there is no area to query.
      if (sketchGeometry == null)
      {
        MessageBox.Show("First select one or more polygons from any layers describing the area to download", "Download default imagery");
        return;
      }

      if (model == null)
      {
        model = new DownloadDialogViewModel { Title = "Download default imagery" };
      }
      else
      {
        model.ClearSettings();
      }

      var dialog = DownloadDialog.CreateDialog(model);
      var result = dialog.ShowDialog();
      if (result == false || result == null)
      {
        //dialog has been either canceled or closed via 'X' button
        return;
      }

      logger.Info("Saving inclusion areas to location=" + dialog.Model.SelectedWorkspaceName.NameString + " name=" + dialog.Model.NewFeatureClassName);

      IWorkspace workspace = null;
      IFeatureDataset featureDataset = null;
      var name = dialog.Model.SelectedWorkspaceName;

      // There are three kinds of output location. A workspace name opens directly. A feature
      // dataset name opens the dataset and uses its workspace, and the dataset is passed on so the
      // new class is created inside it. Anything else is taken as a folder path, stripped of a
      // leading file: prefix in any letter case, and opened as a shapefile workspace.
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
        var nameString = name.NameString;
        nameString = Regex.Replace(nameString, "^file:", "", RegexOptions.IgnoreCase);
        Type shapefileWorkspaceFactoryType = typeof(ESRI.ArcGIS.DataSourcesFile.ShapefileWorkspaceFactoryClass);
        IWorkspaceFactory workspaceFactory = ((IWorkspaceFactory)(Activator.CreateInstance(shapefileWorkspaceFactoryType)));
        workspace = workspaceFactory.OpenFromFile(nameString, 0);
      }


      ///////////////////////////////////////////////
      //Find intersection of selected polygon and default imagery polygons

      sketchGeometry = (IPolygon)sketchGeometry.Project(WGS84Constants.WKID);
      var zoomLevel = 20;
      int x1, x2, y1, y2;
      // At zoom 20, pixel X grows eastward and pixel Y grows southward. So the south-west corner
      // gives x1 and the larger y2, the north-east corner gives x2 and the smaller y1, and both
      // spans come out positive.
      Microsoft.MapPoint.TileSystem.LatLongToPixelXY(sketchGeometry.Envelope.YMin, sketchGeometry.Envelope.XMin, zoomLevel, out x1, out y2);
      Microsoft.MapPoint.TileSystem.LatLongToPixelXY(sketchGeometry.Envelope.YMax, sketchGeometry.Envelope.XMax, zoomLevel, out x2, out y1);
      var desiredRecordCount = 1000;
      // The requested height follows the area's aspect ratio, with the width fixed at 1000; for
      // example, spans of 4000 by 2000 pixels give 1000 * 2000 / 4000 = 500.
      var desiredPixelHeight = (int)(desiredRecordCount * ((double)(y2 - y1) / (x2 - x1)));
      var tokenSource = new System.Threading.CancellationTokenSource();
      var t1 = service.FetchAllCatalogItems(sketchGeometry.Envelope, desiredRecordCount, desiredPixelHeight, tokenSource.Token);
      var t2 = service.FetchDefaultCatalogItems(sketchGeometry.Envelope, desiredRecordCount, desiredPixelHeight, tokenSource.Token);
      var t3 = TaskEx.Delay(new TimeSpan(0, 0, 30));
      // WhenAny completes with whichever finishes first: both fetches together, or the 30-second
      // delay. When the delay wins, the fetch results are not used.
      var completedTask = await TaskEx.WhenAny(TaskEx.WhenAll(t1, t2), t3);
      if (completedTask == t3)
      {
        MessageBox.Show("Timed out making WFS request for default imagery feature polygons", "Error");
        return;
      }
      // Both tasks have completed here; a fetch that failed rethrows through Result as an
      // AggregateException.
      var allFeaturesResponse = t1.Result.ToList();
      var defaultFeaturesResponse = t2.Result.ToList();
      // Only items whose FeatureId appears in the default response are kept, but the objects come
      // from the all-items response; duplicate ids in the default response collapse in the set.
      var defaultFeatureIds = new HashSet<string>(defaultFeaturesResponse.Select(f => f.FeatureId));
      var defaultFeatures = allFeaturesResponse.Where(f => defaultFeatureIds.Contains(f.FeatureId)).ToList();

      sketchGeometry = (IPolygon)sketchGeometry.Project(WGS84Constants.WKID);
      var sketchOp = (IRelationalOperator)sketchGeometry;
      var intersectingFeatures = new List<CatalogFeature>();
      foreach (var feature in defaultFeatures)
      {
        // DEM items are skipped, so only imagery footprints are saved.
        if (feature.SourceUnit == "DEM")
        {
          continue;
        }
        var polygon = (IPolygon)feature.Geometry.Project(WGS84Constants.WKID);
        // Not disjoint means the footprint overlaps or touches the selected area.
        if (!sketchOp.Disjoint(polygon))
        {
          intersectingFeatures.Add(feature);
        }
      }
      if (intersectingFeatures.Count == 0)
      {
        MessageBox.Show("No default imagery was found in the selected area.  Try selecting a smaller polygon because there is a limit on the size of an area that can be queried.");
        return;
      }
      ///////////////////////////////////////////////      



      var fieldNames = new List<String>() { "id", "Headline", "IsColor" };

      ISpatialReference spatialReference = ArcGisUtility.Utility.CreateSpatialReferenceBySRID(WGS84Constants.WKID);
      IFeatureClass featureClass = ArcGisUtility.Utility.SaveObjectsToFeatureClass(
        workspace,
        featureDataset,
        dialog.Model.NewFeatureClassName,
        spatialReference,
        fieldNames, // these are the native field names of the objects
        CatalogFeature.FieldNameMapping, // this maps the field names to actual shapefile (aliased) field names
        intersectingFeatures,
        null);

      if (dialog.Model.DisplayInArcMap)
      {
        IFeatureLayer ftrLayer = new FeatureLayerClass();
        ftrLayer.FeatureClass = featureClass;
        ftrLayer.Name = dialog.Model.NewFeatureClassName;
        ftrLayer.DisplayField = "FeatureId";

        IGeoFeatureLayer layer = ((IGeoFeatureLayer)(ftrLayer));
        // choose a bright random color for the layer
        List<System.Drawing.Color> colors = ArcGisUtility.Utility.GenerateBrightColors();
        Random rand = new Random();
        // rand.Next(count) returns an index from 0 to count-1, so any generated color can be
        // picked; here the outline is drawn 1.0 wide.
        System.Drawing.Color randomColor = colors[rand.Next(colors.Count)];
        layer.Renderer = ((IFeatureRenderer)(ArcGisUtility.Utility.CreateOutlineRenderer(randomColor.R, randomColor.G, randomColor.B, 1.0)));

        ArcMap.Document.FocusMap.AddLayer((ILayer)ftrLayer);
      }
      else
      {
        MessageBox.Show("Features successfully downloaded.", "Message");
      }
    }


    /// <summary>
    /// Union the selected polygons from all visible features and
    /// return a polygon that represents the union
    /// </summary>
    /// <param name="map"></param>
    /// <returns></returns>
    private static IPolygon UnionSelectedPolygons(IMap map)
    {
      // get a list of selected objects from any visible polygon layers
      ISelection selection = ArcMap.Document.FocusMap.FeatureSelection;
      // The focus map's selection is read; a selection that does not enumerate as IEnumFeature
      // leaves the result null.
      IEnumFeature enumFeatures = selection as IEnumFeature;

      IPolygon polygon = null;

      ISpatialReference outSpatialReference = ArcGisUtility.Utility.CreateSpatialReferenceBySRID(WGS84Constants.WKID);

      if (enumFeatures != null)
      {
        // Reset rewinds the enumerator so the loop starts at the first selected feature.
        enumFeatures.Reset();
        IFeature feature = null;
        while ((feature = enumFeatures.Next()) != null)
        {
          if (feature.Shape is IPolygon)
          {
            // ShapeCopy gives a separate geometry, so projecting it to WGS84 leaves the feature's
            // stored shape unchanged.
            IPolygon inPoly = (IPolygon)feature.ShapeCopy;
            inPoly.Project(outSpatialReference);
            if (polygon == null)
              polygon = inPoly;
            else
            {
              ITopologicalOperator topop = (ITopologicalOperator)polygon;
              // Each new polygon is unioned into the running result, so selections A, B and C give
              // (A ∪ B) ∪ C; features that are not polygons are ignored.
              polygon = (IPolygon)topop.Union(inPoly);
            }

          }
        }
      }

      // Null when nothing selected was a polygon.
      return polygon;
    }
  }
}
