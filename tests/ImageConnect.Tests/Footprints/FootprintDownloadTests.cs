/*
 * Runs the add-in's footprint downloads without their WPF dialogs and checks the shapefiles they
 * write. The first test queries the catalog by the selection's envelope, keeps only default,
 * non-DEM items whose footprints really meet the selected polygon, and saves them with the
 * footprint field mapping. The second test fills the in-memory RPM polygons layer from the service
 * and exports it together with its layer file. Each test writes into its own temporary folder from
 * ShapefileFolder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using GalaSoft.MvvmLight.Ioc;
using ImageConnect.Tests.AddIn;
using ImageConnect.Tests.Browse;
using Utility = WeltaTo.ArcGisUtility.Utility;
using WeltaTo.ImageConnect;
using WeltaTo.ImageConnect.Layers;
using WeltaTo.ImageConnect.Models;
using WeltaTo.ImageConnect.Services;
using Xunit;

namespace ImageConnect.Tests.Footprints
{
    // J7, J8: the footprints written to a shapefile folder once the (WPF) download dialog has given its location.
    public class FootprintDownloadTests
    {
        static IWorkspace ShapefileFolder()
        {
            // A GUID-named folder for each call keeps the tests from finding each other's
            // shapefiles.
            string folder = Path.Combine(Path.GetTempPath(), "footprints-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return new ShapefileWorkspaceFactoryClass().OpenFromFile(folder, 0);
        }

        [Fact]
        public void DefaultImagesTouchingTheSelectionAreSavedWithShortFieldNames()
        {
            var service = BrowseLogin.LogIn(AddInSession.CommercialConnectId);
            // A triangle whose envelope reaches the north-west corner of the 2023 Denver image but whose shape does not.
            var ring = new RingClass();
            // The ring closes by repeating its first vertex.
            var points = new[] { new WKSPoint { X = -105.099, Y = 39.849 }, new WKSPoint { X = -105.055, Y = 39.849 }, new WKSPoint { X = -105.099, Y = 39.830 }, new WKSPoint { X = -105.099, Y = 39.849 } };
            new GeometryEnvironmentClass().SetWKSPoints(ring, ref points);
            var selection = new PolygonClass { SpatialReference = Utility.CreateSpatialReferenceBySRID(4326) };
            object missing = Type.Missing;
            selection.AddGeometry(ring, ref missing, ref missing);

            // DownloadDefaultImagery.Download from its queries to the feature class (its dialog and message boxes are WPF).
            var all = service.FetchAllCatalogItems(selection.Envelope, 1000, 430, CancellationToken.None).Result.ToList();
            var defaults = service.FetchDefaultCatalogItems(selection.Envelope, 1000, 430, CancellationToken.None).Result.ToList();
            Assert.Equal(2, defaults.Count);
            var defaultIds = new HashSet<string>(defaults.Select(f => f.FeatureId));
            // Envelope queries also return images that only touch the triangle's bounding box.
            // Disjoint against the polygon itself drops those, the source unit check drops DEM
            // items, and one feature is left.
            var kept = all.Where(f => defaultIds.Contains(f.FeatureId) && f.SourceUnit != "DEM"
                && !((IRelationalOperator)selection).Disjoint(f.Geometry.Project(4326))).ToList();
            var workspace = ShapefileFolder();
            // The ignore list drops Headline. FieldNameMapping shortens long names to fit the
            // shapefile's ten-character field limit, so CE90Accuracy is written as CE90Acc.
            var featureClass = Utility.SaveObjectsToFeatureClass(workspace, null, "default_footprints.shp", Utility.CreateSpatialReferenceBySRID(4326),
                new List<string> { "id", "Headline", "IsColor" }, CatalogFeature.FieldNameMapping, kept, null);

            var cursor = featureClass.Search(null, false);
            var feature = cursor.NextFeature();
            // Exactly one image survives the filtering.
            Assert.Null(cursor.NextFeature());
            Assert.Equal("973b154b-3a2c-4f4e-a9fa-26c24220e084", feature.get_Value(featureClass.FindField("FeatureId")));
            Assert.Equal("10.2 meters", feature.get_Value(featureClass.FindField("CE90Acc")));
            Assert.Equal(-1, featureClass.FindField("CE90Accuracy"));
            Assert.Equal(-1, featureClass.FindField("Headline"));
            Assert.False(feature.Shape.IsEmpty);
        }

        [Fact]
        public void RpmPolygonsExportToAShapefileWithTheirLayerFile()
        {
            var service = BrowseLogin.LogIn(AddInSession.GovernmentConnectId, BrowseLogin.GovernmentUser, BrowseLogin.GovernmentPassword);
            var rpmLayer = new FeatureLayerMemoryWorkspace(SimpleIoc.Default.GetInstance<IOGCWFSService>().SRIDdefault).RpmPolygonsLayer;
            rpmLayer.AddItems(service.FetchRpmPolygonItems(BrowseLogin.Box(-105.02, 39.72, -104.93, 39.78), 1024, 768, CancellationToken.None).Result);
            var workspace = ShapefileFolder();

            // The export reports success and writes the .lyr file beside the shapefile.
            Assert.True(rpmLayer.ExportFeatureClass(workspace, null, "rpm_changes.shp", new CancelTrackerClass()));

            // The feature class is opened by its name, without the .shp extension.
            var featureClass = ((IFeatureWorkspace)workspace).OpenFeatureClass("rpm_changes");
            var types = new List<object>();
            var cursor = featureClass.Search(null, false);
            for (var feature = cursor.NextFeature(); feature != null; feature = cursor.NextFeature())
                types.Add(feature.get_Value(featureClass.FindField("Type")));
            // Types are sorted so the check does not depend on the order in which the service
            // returned the polygons.
            Assert.Equal(new object[] { "New Construction", "Vegetation Loss" }, types.OrderBy(t => t));
            Assert.True(File.Exists(Path.Combine(workspace.PathName, "rpm_changes.lyr")));
        }
    }
}
