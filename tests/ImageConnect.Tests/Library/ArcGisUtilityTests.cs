/*
 * Tests the ArcGisUtility helpers on ArcObjects classes: SaveObjectsToFeatureClass turning plain
 * objects into features, and the searches over a map's table of contents. The save test builds its
 * own in-memory workspace. The TOC tests share a map that the constructor builds. xUnit makes a
 * new instance for each test, so every test starts from an unmodified map even though one test
 * adds extensions to a layer.
 */
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using WeltaTo.ArcGisUtility;
using Xunit;

namespace ImageConnect.Tests.Library
{
    // 001 Utility on the ArcObjects stand-in: saving objects to a feature class, and the TOC layer searches.
    public class ArcGisUtilityTests
    {
        /// <summary>
        /// Property order gives the field order. The test's ignore list leaves out Note and
        /// Footprint, Label is renamed, and Outline becomes the Shape field.
        /// </summary>
        public class Scene
        {
            public string Name { get; set; }
            public int Revision { get; set; }
            public double CloudCover { get; set; }
            public string Note { get; set; }
            public string Label { get; set; }
            public IPolygon Outline { get; set; }
            public IPolygon Footprint { get; set; }
        }

        static IPolygon Square(double lon, double lat)
        {
            var polygon = new PolygonClass();
            // A one-degree square in WGS 84 with its south-west corner at the given point.
            polygon.SetRectangle(new EnvelopeClass { XMin = lon, XMax = lon + 1, YMin = lat, YMax = lat + 1, SpatialReference = Utility.CreateSpatialReferenceBySRID(4326) });
            return polygon;
        }

        [Fact]
        public void SaveObjectsToFeatureClassWritesMappedFieldsValuesAndProjectedShapes()
        {
            var workspace = (IWorkspace)Utility.CreateInMemoryWorkspace("scenes");
            var sr = Utility.CreateSpatialReferenceBySRID(3857);
            var scenes = new[]
            {
                new Scene { Name = "A", Revision = 2, CloudCover = 0.25, Note = "left out", Label = "first", Outline = Square(10, 0), Footprint = Square(50, 50) },
                new Scene { Name = "B", Revision = 5, CloudCover = 0.5, Label = "second", Outline = Square(-77, 38) },
            };
            var ignore = new[] { "Note", "Footprint" };
            var mapping = new Dictionary<string, string> { { "Label", "LABEL_TXT" } };

            // The feature class is in Web Mercator while the source squares are in WGS 84, so the
            // save has to project the shapes.
            var fc = Utility.SaveObjectsToFeatureClass(workspace, null, "Scenes", sr, ignore, mapping, scenes, null);

            Assert.Equal(new[] { "ObjectId", "Shape", "Name", "Revision", "CloudCover", "LABEL_TXT" },
                Enumerable.Range(0, fc.Fields.FieldCount).Select(i => fc.Fields.get_Field(i).Name));
            var rows = new List<string>();
            var cursor = fc.Search(null, false);
            // Fields 2 to 5 are Name, Revision, CloudCover and LABEL_TXT.
            for (IFeature f; (f = cursor.NextFeature()) != null;)
                rows.Add(string.Join(" ", Enumerable.Range(2, 4).Select(i => f.get_Value(i))) + " " + f.Shape.SpatialReference.FactoryCode + " " + (int)f.Shape.Envelope.XMin);
            // XMin is the projected west edge truncated by the int cast: 10 degrees becomes
            // 1113194.9 m, shown as 1113194, and -77 degrees becomes about -8571600.7 m, shown as
            // -8571600.
            Assert.Equal(new[] { "A 2 0.25 first 3857 1113194", "B 5 0.5 second 3857 -8571600" }, rows);
            // The source object's outline keeps its own spatial reference after saving.
            Assert.Equal(4326, scenes[0].Outline.SpatialReference.FactoryCode);

            // Saving again replaces the class; a cancelled save returns null and leaves no class behind.
            var cancel = new CancelTrackerClass();
            // The tracker is already cancelled when the save starts.
            cancel.Cancel();
            Assert.Null(Utility.SaveObjectsToFeatureClass(workspace, null, "Scenes", sr, ignore, mapping, scenes, cancel));
            // NameExists checks the workspace itself, not just the null return value.
            Assert.False(((IWorkspace2)workspace).get_NameExists(esriDatasetType.esriDTFeatureClass, "Scenes"));
        }

        // Map: roads, Group { Inner { tiles }, images }.
        readonly MapClass map = new MapClass();
        readonly FeatureLayerClass roads = new FeatureLayerClass { Name = "Roads" };
        readonly FeatureLayerClass images = new FeatureLayerClass { Name = "Images" };
        readonly WMTSLayerClass tiles = new WMTSLayerClass { Name = "Tiles" };
        readonly GroupLayerClass group = new GroupLayerClass { Name = "Group" };
        readonly GroupLayerClass inner = new GroupLayerClass { Name = "Inner" };

        /// <summary>
        /// Builds the nesting shown in the comment above: tiles inside Inner, Inner and images
        /// inside Group, then roads at map level.
        /// </summary>
        public ArcGisUtilityTests()
        {
            inner.Add(tiles);
            group.Add(inner);
            group.Add(images);
            map.AddLayer(group);
            map.AddLayer(roads);
        }

        [Fact]
        public void TocEnumerationAndTypeSearchDescendIntoGroups()
        {
            // Enumeration returns only non-group layers, in TOC order; roads, added last, comes
            // first.
            Assert.Equal(new ILayer[] { roads, tiles, images }, Utility.EnumerateTOCLayers(map));
            // FindLayerByType includes group layers and walks depth first, each group before its
            // children.
            Assert.Equal(new ILayer[] { roads, group, inner, tiles, images }, map.FindLayerByType<ILayer>());
            Assert.Equal(new IFeatureLayer[] { roads, images }, map.FindLayerByType<IFeatureLayer>());
            // EnumLayer wraps an array, and its Next returns null once the array is used up.
            var layers = new EnumLayer(new ILayer[] { roads });
            Assert.Same(roads, layers.Next());
            Assert.Null(layers.Next());
            Assert.True(Utility.MapHasLayer(map, tiles));
            // A different layer object with the same name does not count, because the layer
            // overload matches the object, not its name.
            Assert.False(Utility.MapHasLayer(map, new FeatureLayerClass { Name = "Roads" }));
            // The name overload ignores case.
            Assert.True(Utility.MapHasLayer(map, "images"));
            Assert.False(Utility.MapHasLayer(map, "Elsewhere"));
        }

        [Fact]
        public void FindLayerByNameAndTypeGivesParentGroupAndIndex()
        {
            // parent and index start with values that the search must overwrite.
            IGroupLayer parent = group;
            int index = -1;
            Assert.Same(roads, Utility.FindLayerByNameAndType<IFeatureLayer>(map, "Roads", ref parent, ref index));
            // A top-level layer reports no parent group and its index within the map.
            Assert.Equal(new object[] { null, 0 }, new object[] { parent, index });
            Assert.Same(images, Utility.FindLayerByNameAndType<IFeatureLayer>(map, "Images", ref parent, ref index));
            Assert.Equal(new object[] { group, 1 }, new object[] { parent, index });
            // A layer two groups deep reports its nearest group, Inner.
            Assert.Same(tiles, Utility.FindLayerByNameAndType<IWMTSLayer>(map, "Tiles", ref parent, ref index));
            Assert.Equal(new object[] { inner, 0 }, new object[] { parent, index });

            Assert.Same(inner, Utility.FindLayerByNameAndType<IGroupLayer>(map, "Inner"));
            // Tiles exists but is not a feature layer, so the typed search gives null.
            Assert.Null(Utility.FindLayerByNameAndType<IFeatureLayer>(map, "Tiles"));
        }

        [Fact]
        public void GetLayerExtensionReturnsFirstExtensionOfType()
        {
            var extension = new List<int>();
            // The string added first does not match List<int>, so the search must skip it.
            images.AddExtension("not it");
            images.AddExtension(extension);

            Assert.Same(extension, images.GetLayerExtension<List<int>>());
            Assert.Null(roads.GetLayerExtension<List<int>>());
        }
    }
}
