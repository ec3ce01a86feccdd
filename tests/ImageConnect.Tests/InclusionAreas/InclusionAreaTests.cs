/*
 * Exercises the inclusion-area workflow of the layer application service after InclusionAreaLogin.
 * The tests list a connect id's projects, add one project as a WFS-backed map layer and merge
 * served areas into it, download a project's areas to a file geodatabase, and send local edits
 * back as one WFS transaction. The layer tests add their layer to the focus map and remove it in
 * finally, so later tests find the map unchanged. Features and Value are the helpers every test
 * uses to read what a feature class holds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using WeltaTo.ArcGisUtility;
using Utility = WeltaTo.ArcGisUtility.Utility;
using WeltaTo.ImageConnect;
using WeltaTo.ImageConnect.Layers;
using WeltaTo.ImageConnect.Services;
using WeltaTo.ImageConnect.ViewModel;
using WeltaTo.OGCUtility.OGC;
using Xunit;

namespace ImageConnect.Tests.InclusionAreas
{
    // J9-J11 against the stand-in server. The edit test changes the server's DEN-2024-01 areas; the others read DCA-2024-02.
    public class InclusionAreaTests
    {
        /// <summary>
        /// These envelopes carry no spatial reference; they serve as the extents passed to
        /// FetchInclusionAreaItems.
        /// </summary>
        static readonly IEnvelope Denver = new EnvelopeClass { XMin = -105.1, YMin = 39.7, XMax = -104.8, YMax = 39.8 };
        static readonly IEnvelope WashingtonDC = new EnvelopeClass { XMin = -77.1, YMin = 38.8, XMax = -76.9, YMax = 38.95 };

        static List<IFeature> Features(IFeatureClass featureClass)
        {
            var features = new List<IFeature>();
            // The cursor does not recycle, so each feature in the list is its own object rather
            // than one reused row.
            var cursor = featureClass.Search(null, false);
            for (var feature = cursor.NextFeature(); feature != null; feature = cursor.NextFeature())
                features.Add(feature);
            return features;
        }

        static object Value(IFeature feature, string field) { return feature.get_Value(feature.Fields.FindField(field)); }

        [Fact]
        public void ConnectIdListsItsInclusionAreaProjects()
        {
            var service = InclusionAreaLogin.LogIn();
            // Called with no extent, and the assertion expects areas of both projects in the
            // result.
            var served = service.FetchInclusionAreaItems(null, false, CancellationToken.None).Result;
            // Distinct and OrderBy reduce the areas to one sorted entry per project.
            var projectIds = served.Descendants(Namespaces.DgNs + "project_id").Select(e => e.Value).Distinct().OrderBy(id => id);
            Assert.Equal(new[] { "DCA-2024-02", "DEN-2024-01" }, projectIds);
        }

        [Fact]
        public void ChosenProjectBecomesALayerThatTheMapUpdateFills()
        {
            var service = InclusionAreaLogin.LogIn();
            var map = ArcMap.Document.FocusMap;
            var wfsLayer = service.AddInclusionAreaLayer("DCA-2024-02");
            try
            {
                // The map update's inclusion branch finds the layer by its extension, then merges the served areas.
                var found = Utility.FindLayerByType<IFeatureLayer>(map).Single(l => l.Name == "Inclusion Areas (DCA-2024-02)");
                Assert.Same(wfsLayer, found.GetLayerExtension<ArcGisWfsLayer>());
                service.UpdateInclusionAreaLayer(service.FetchInclusionAreaItems(WashingtonDC, true, CancellationToken.None).Result);
                var merged = Features(wfsLayer.FeatureClass);
                Assert.Equal(new object[] { "National Mall" }, merged.Select(f => Value(f, "name")));
                // Merged features keep the server's gml:id, which starts with the feature type
                // name.
                Assert.StartsWith("InclusionArea.", (string)Value(merged[0], "GmlId"));

                // Panning back keeps the feature (same OID), panning away removes it.
                service.UpdateInclusionAreaLayer(service.FetchInclusionAreaItems(WashingtonDC, true, CancellationToken.None).Result);
                // Fetching the same extent again must update the existing feature rather than
                // delete and re-add it, so its object ID stays the same.
                Assert.Equal(merged[0].OID, Features(wfsLayer.FeatureClass).Single().OID);
                service.UpdateInclusionAreaLayer(service.FetchInclusionAreaItems(Denver, true, CancellationToken.None).Result);
                // Denver holds no DCA-2024-02 areas, so the merge empties the layer.
                Assert.Empty(Features(wfsLayer.FeatureClass));
            }
            finally { map.DeleteLayer(wfsLayer.Layer); }
        }

        [Fact]
        public void DownloadWritesTheProjectsAreasToAFileGeodatabase()
        {
            var service = InclusionAreaLogin.LogIn();
            var folder = Path.Combine(Path.GetTempPath(), "inclusion-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var workspace = (IFeatureWorkspace)Utility.CreateFileGdbWorkspace(folder, "areas.gdb");
            // Both clauses must hold: the connect id must match exactly and the project id without
            // regard to case, so the lower-case literal still selects DCA-2024-02.
            var filter = new Filter
            {
                FilterClause = new And
                {
                    FilterClauses = new List<FilterClause>
                    {
                        new PropertyIsEqualTo { ValueReference = "dg:connect_id", Literal = ConnectionSettingsViewModel.ConnectId },
                        new PropertyIsEqualTo { ValueReference = "dg:project_id", Literal = "dca-2024-02", MatchCase = false }
                    }
                }
            };

            // The served areas are written to a new feature class named Areas in the geodatabase.
            var featureClass = service.FetchInclusionAreaItemsToFeatureClass(workspace, null, "Areas", filter).Result;

            var feature = Features(featureClass).Single();
            Assert.Equal("DCA-2024-02", Value(feature, "project_id"));
            Assert.StartsWith("InclusionArea.", (string)Value(feature, "GmlId"));
            Assert.False(feature.Shape.IsEmpty);
        }

        [Fact]
        public void EditsGoBackAsOneTransactionAndTheNewIdComesBack()
        {
            var service = InclusionAreaLogin.LogIn();
            var map = ArcMap.Document.FocusMap;
            var wfsLayer = service.AddInclusionAreaLayer("DEN-2024-01");
            try
            {
                service.UpdateInclusionAreaLayer(service.FetchInclusionAreaItems(Denver, true, CancellationToken.None).Result);
                var areas = Features(wfsLayer.FeatureClass).OrderBy(f => (string)Value(f, "name")).ToList(); // Central Park, Downtown Denver
                var featureClass = wfsLayer.FeatureClass;

                // What the edit session leaves: a new area (with the values OnCreateFeature sets), a renamed one, a deleted one.
                var created = featureClass.CreateFeature();
                // The new area is a 0.01-degree square in the feature class's own spatial
                // reference.
                var shape = new PolygonClass { SpatialReference = ((IGeoDataset)featureClass).SpatialReference };
                shape.SetRectangle(new EnvelopeClass { XMin = -104.95, YMin = 39.72, XMax = -104.94, YMax = 39.73, SpatialReference = shape.SpatialReference });
                created.Shape = shape;
                created.set_Value(featureClass.FindField("name"), "City Park");
                created.set_Value(featureClass.FindField("connect_id"), ConnectionSettingsViewModel.ConnectId);
                created.set_Value(featureClass.FindField("project_id"), service.InclusionAreaProjectId);
                created.Store();
                var renamed = areas[1];
                renamed.set_Value(featureClass.FindField("name"), "Downtown Denver East");
                renamed.Store();
                // The deleted area's id is read before the transaction, since the Delete action
                // needs only that id.
                string deletedId = (string)Value(areas[0], "GmlId");

                // Insert, delete and update go to the server in one request. The update lists only
                // the name field, the one that changed.
                var transaction = new[]
                {
                    wfsLayer.CreateWfsInsertFromFeature(created),
                    wfsLayer.CreateWfsDeleteFromGmlId(deletedId),
                    wfsLayer.CreateWfsUpdateFromFeature(renamed, new List<int> { featureClass.FindField("name") })
                };
                var response = Assert.IsType<TransactionResponse>(service.ExecuteWfsTransaction(transaction, CancellationToken.None).Result);

                // The summary order here is inserted, updated, deleted, with one of each.
                Assert.Equal(new[] { 1, 1, 1 }, new[] { response.TransactionSummary.TotalInserted, response.TransactionSummary.TotalUpdated, response.TransactionSummary.TotalDeleted });
                var inserted = response.InsertResults.Features.Single();
                // The insert result's handle is the local OID, which ties the server's new
                // resource id back to the created feature.
                Assert.Equal(created.OID.ToString(), inserted.Handle);
                // A fresh fetch keyed by gml:id confirms the server state: the new rid names City
                // Park, the renamed area keeps its id, and the deleted id is gone.
                var served = service.FetchInclusionAreaItems(Denver, true, CancellationToken.None).Result
                    .Descendants(Namespaces.DgNs + "InclusionArea").ToDictionary(e => (string)e.Attribute(Namespaces.GmlNs + "id"), e => (string)e.Element(Namespaces.DgNs + "name"));
                Assert.Equal("City Park", served[inserted.ResourceId.rid]);
                Assert.Equal("Downtown Denver East", served[(string)Value(renamed, "GmlId")]);
                Assert.False(served.ContainsKey(deletedId));
            }
            finally { map.DeleteLayer(wfsLayer.Layer); }
        }
    }
}
