// Stand-in for ESRI ArcObjects (ESRI.ArcGIS.Carto classes), written for this project from its callers; not the vendor's code.
// Maps and group layers hold layers; feature layers hold a feature class, a definition expression and a selection;
// renderers are property bags; nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Carto
{
    internal class EnumLayerImpl : IEnumLayer
    {
        private readonly List<ILayer> layers;
        private int next;
        internal EnumLayerImpl(IEnumerable<ILayer> layers) { this.layers = layers.ToList(); }
        public ILayer Next() { return next < layers.Count ? layers[next++] : null; }
        public void Reset() { next = 0; }
    }

    /// <summary>The selected features of a map's feature layers, as ArcMap's map selection enumerates them.</summary>
    internal class MapSelection : ISelection, IEnumFeature
    {
        private readonly List<IFeature> features;
        private int next;
        internal MapSelection(IEnumerable<IFeature> features) { this.features = features.ToList(); }
        public void Reset() { next = 0; }
        public IFeature Next() { return next < features.Count ? features[next++] : null; }
    }

    /// <summary>
    /// A map: a list of layers (index 0 on top), a screen display whose transformation holds the extent, and the
    /// IActiveViewEvents ItemDeleted / ContentsChanged events raised when layers are deleted, added or inserted.
    /// With autoArrange, layers go above the first layer of larger LayerWeight.
    /// </summary>
    [Guid("AB7CDF6D-8C9F-40B6-8D5A-7FDEBC16B801")]
    public class MapClass : IMap, IMapLayers, IActiveView, IActiveViewEvents_Event
    {
        private readonly List<ILayer> layers = new List<ILayer>();
        private readonly ScreenDisplayClass screenDisplay = new ScreenDisplayClass();

        public event IActiveViewEvents_ItemDeletedEventHandler ItemDeleted;
        public event IActiveViewEvents_ContentsChangedEventHandler ContentsChanged;

        private DisplayTransformationClass Transformation { get { return (DisplayTransformationClass)screenDisplay.DisplayTransformation; } }
        public IScreenDisplay ScreenDisplay { get { return screenDisplay; } }
        public int LayerCount { get { return layers.Count; } }
        public ILayer get_Layer(int index) { return layers[index]; }

        private static void Collect(IEnumerable<ILayer> source, bool recursive, List<ILayer> result)
        {
            foreach (var layer in source)
            {
                result.Add(layer);
                var group = layer as GroupLayerClass;
                if (recursive && group != null) Collect(group.Children, true, result);
            }
        }

        /// <summary>All layers, or those implementing the interface whose IID is the UID's value.</summary>
        public IEnumLayer get_Layers(IUID uid, bool recursive)
        {
            Type filter = uid == null ? null : typeof(ILayer).Assembly.GetTypes()
                .FirstOrDefault(t => t.IsInterface && string.Equals(t.GUID.ToString("B"), Convert.ToString(uid.Value), StringComparison.OrdinalIgnoreCase));
            var all = new List<ILayer>();
            Collect(layers, recursive, all);
            return new EnumLayerImpl(all.Where(l => uid == null || (filter != null && filter.IsInstanceOfType(l))));
        }

        private void OnContentsChanged()
        {
            var handler = ContentsChanged;
            if (handler != null) handler();
        }

        public void AddLayer(ILayer layer)
        {
            layers.Insert(0, layer);
            OnContentsChanged();
        }

        public void DeleteLayer(ILayer layer)
        {
            if (!Remove(layers, layer)) return;
            var handler = ItemDeleted;
            if (handler != null) handler(layer);
            OnContentsChanged();
        }

        private static bool Remove(List<ILayer> list, ILayer layer)
        {
            return list.Remove(layer) || list.OfType<GroupLayerClass>().Any(g => Remove(g.Children, layer));
        }

        public void InsertLayer(ILayer layer, bool autoArrange, int pos)
        {
            Place(layers, layer, autoArrange, pos);
            OnContentsChanged();
        }

        public void InsertLayerInGroup(IGroupLayer pGroupLayer, ILayer layer, bool autoArrange, int pos)
        {
            Place(((GroupLayerClass)pGroupLayer).Children, layer, autoArrange, pos);
            OnContentsChanged();
        }

        private static void Place(List<ILayer> list, ILayer layer, bool autoArrange, int pos)
        {
            if (autoArrange)
            {
                double weight = Weight(layer);
                pos = list.FindIndex(l => Weight(l) > weight);
                if (pos < 0) pos = list.Count;
            }
            list.Insert(Math.Max(0, Math.Min(pos, list.Count)), layer);
        }

        private static double Weight(ILayer layer)
        {
            var position = layer as ILayerPosition;
            return position == null ? 0 : position.LayerWeight;
        }

        /// <summary>Scale of the fitted bounds on the device frame at 96 dpi (degrees taken at the equator).</summary>
        public double MapScale
        {
            get
            {
                var env = Transformation.FittedBounds;
                var frame = Transformation.DeviceFrame;
                double width = env.XMax - env.XMin;
                if (!(SpatialReference is ProjectedCoordinateSystemClass)) width *= Math.PI / 180.0 * 6378137.0;
                return width / ((frame.right - frame.left) / 96.0 * 0.0254);
            }
        }

        /// <summary>Setting it projects the current extent into the new spatial reference.</summary>
        public ISpatialReference SpatialReference
        {
            get { return Transformation.SpatialReference; }
            set
            {
                bool hadExtent = Transformation.HasVisibleBounds;
                var env = Transformation.VisibleBounds;
                Transformation.SpatialReference = value;
                if (hadExtent)
                {
                    env.Project(value);
                    Transformation.VisibleBounds = env;
                }
            }
        }

        public ISelection FeatureSelection
        {
            get
            {
                var all = new List<ILayer>();
                Collect(layers, true, all);
                return new MapSelection(all.OfType<FeatureLayerClass>().SelectMany(l => l.SelectedFeatures()));
            }
        }

        /// <summary>An envelope given in another spatial reference is projected into the map's, as ArcMap does.</summary>
        public IEnvelope Extent
        {
            get { return Transformation.FittedBounds; }
            set
            {
                if (value.SpatialReference != null && SpatialReference != null && value.SpatialReference.FactoryCode != SpatialReference.FactoryCode)
                {
                    value = (IEnvelope)((IClone)value).Clone();
                    value.Project(SpatialReference);
                }
                Transformation.VisibleBounds = value;
            }
        }

        /// <summary>
        /// Both refresh methods have empty bodies, so nothing is redrawn, while ArcMap's active
        /// view redraws the given phase or the whole view.
        /// </summary>
        public void PartialRefresh(esriViewDrawPhase phase, object data, IEnvelope envelope) { }
        public void Refresh() { }
    }

    /// <summary>Name, visibility, scale range, weight, transparency and extensions shared by the layers.</summary>
    public abstract class LayerBase : ILayer, ILayerPosition, ILayerExtensions, ILayerEffects
    {
        private readonly List<object> extensions = new List<object>();
        public string Name { get; set; } = "";
        public bool Visible { get; set; } = true;
        public double MinimumScale { get; set; }
        public double LayerWeight { get; set; }
        public short Transparency { get; set; }
        public int ExtensionCount { get { return extensions.Count; } }
        public object get_Extension(int index) { return extensions[index]; }
        public void AddExtension(object ext) { extensions.Add(ext); }
    }

    [ComImport, Guid("AB7CDF6D-8C9F-40B6-8D5A-7FDEBC16B802"), CoClass(typeof(FeatureLayerClass))]
    public interface FeatureLayer : IFeatureLayer { }

    [Guid("AB7CDF6D-8C9F-40B6-8D5A-7FDEBC16B803")]
    public class LegendGroupClass : ILegendGroup
    {
        public bool Visible { get; set; } = true;
    }

    [Guid("AB7CDF6D-8C9F-40B6-8D5A-7FDEBC16B804")]
    public class FeatureLayerClass : LayerBase, FeatureLayer, IFeatureLayer, IGeoFeatureLayer, IFeatureLayerDefinition, IFeatureSelection, ILegendInfo
    {
        private readonly LegendGroupClass legendGroup = new LegendGroupClass();
        private SortedSet<int> selected = new SortedSet<int>();

        public IFeatureClass FeatureClass { get; set; }
        public string DisplayField { get; set; }
        public IFeatureRenderer Renderer { get; set; }
        public string DefinitionExpression { get; set; }
        public int LegendGroupCount { get { return Renderer == null ? 0 : 1; } }
        public ILegendGroup get_LegendGroup(int index) { return legendGroup; }

        private static string Combine(string a, string b)
        {
            if (string.IsNullOrWhiteSpace(a)) return b;
            if (string.IsNullOrWhiteSpace(b)) return a;
            return "(" + a + ") AND (" + b + ")";
        }

        private IEnumerable<IFeature> Features(string whereClause)
        {
            var cursor = FeatureClass.Search(new QueryFilterClass { WhereClause = whereClause }, false);
            for (IFeature feature; (feature = cursor.NextFeature()) != null;) yield return feature;
        }

        /// <summary>Extent of the feature class's features.</summary>
        public IEnvelope AreaOfInterest
        {
            get
            {
                var env = new EnvelopeClass { SpatialReference = ((IGeoDataset)FeatureClass).SpatialReference };
                foreach (var shape in Features(null).Select(f => f.Shape).Where(s => s != null && !s.IsEmpty))
                {
                    var e = shape.Envelope;
                    env.Include(e.XMin, e.YMin);
                    env.Include(e.XMax, e.YMax);
                }
                return env;
            }
        }

        public void Clear() { selected.Clear(); }

        /// <summary>Selects the features matching the filter and the definition expression.</summary>
        public void SelectFeatures(IQueryFilter Filter, esriSelectionResultEnum Method, bool justOne)
        {
            var found = Features(Combine(Filter == null ? null : Filter.WhereClause, DefinitionExpression)).Select(f => f.OID);
            if (justOne) found = found.Take(1);
            var set = new SortedSet<int>(found);
            switch (Method)
            {
                case esriSelectionResultEnum.esriSelectionResultNew: selected = set; break;
                case esriSelectionResultEnum.esriSelectionResultAdd: selected.UnionWith(set); break;
                case esriSelectionResultEnum.esriSelectionResultSubtract: selected.ExceptWith(set); break;
                case esriSelectionResultEnum.esriSelectionResultAnd: selected.IntersectWith(set); break;
                case esriSelectionResultEnum.esriSelectionResultXOR: selected.SymmetricExceptWith(set); break;
            }
        }

        internal IEnumerable<IFeature> SelectedFeatures()
        {
            var existing = new HashSet<int>(Features(null).Select(f => f.OID));
            return selected.Where(existing.Contains).Select(FeatureClass.GetFeature);
        }

        /// <summary>A new layer on the same feature class limited to the selection (or to this layer's definition).</summary>
        public IFeatureLayer CreateSelectionLayer(string LayerName, bool useCurrentSelection, string joinTableNames, string Expression)
        {
            // joinTableNames is ignored here, so the new layer gets no joined tables, whereas
            // ArcObjects uses it for the layer's joins.
            string clause = useCurrentSelection ? FeatureClass.OIDFieldName + " IN (" + string.Join(",", selected) + ")" : DefinitionExpression;
            return new FeatureLayerClass
            {
                Name = LayerName, FeatureClass = FeatureClass, Renderer = Renderer, DisplayField = DisplayField,
                DefinitionExpression = Combine(clause, Expression)
            };
        }

        internal FeatureLayerClass Copy()
        {
            return new FeatureLayerClass
            {
                Name = Name, Visible = Visible, FeatureClass = FeatureClass, Renderer = Renderer, DisplayField = DisplayField,
                DefinitionExpression = DefinitionExpression, LayerWeight = LayerWeight, Transparency = Transparency, MinimumScale = MinimumScale
            };
        }
    }

    [Guid("AB7CDF6D-8C9F-40B6-8D5A-7FDEBC16B805")]
    public class GroupLayerClass : LayerBase, IGroupLayer, ICompositeLayer
    {
        internal readonly List<ILayer> Children = new List<ILayer>();
        public void Add(ILayer Layer) { Children.Add(Layer); }
        public int Count { get { return Children.Count; } }
        public ILayer get_Layer(int index) { return Children[index]; }
    }

    /// <summary>A WMTS layer: keeps the connection name it was connected with, the tile matrix set and dimensions.</summary>
    [Guid("AB7CDF6D-8C9F-40B6-8D5A-7FDEBC16B806")]
    public class WMTSLayerClass : LayerBase, IWMTSLayer
    {
        public IName ConnectionName { get; private set; }
        public string TileMatrixSet { get; set; }
        public IPropertySet Dimensions { get; set; }

        /// <summary>
        /// Only the name is kept and any non-null name counts as success; no service is contacted,
        /// unlike ArcObjects, whose WMTS layer connects to the server the name describes.
        /// </summary>
        public bool Connect(IName pName)
        {
            ConnectionName = pName;
            return pName != null;
        }
    }

    [Guid("AB7CDF6D-8C9F-40B6-8D5A-7FDEBC16B807")]
    public class SimpleRendererClass : ISimpleRenderer, IFeatureRenderer
    {
        public ISymbol Symbol { get; set; }
    }

    [Guid("AB7CDF6D-8C9F-40B6-8D5A-7FDEBC16B808")]
    public class UniqueValueRendererClass : IUniqueValueRenderer, IFeatureRenderer
    {
        private string[] fields = new string[0];
        private readonly List<string> values = new List<string>();
        private readonly Dictionary<string, string> labels = new Dictionary<string, string>();
        private readonly Dictionary<string, string> headings = new Dictionary<string, string>();
        private readonly Dictionary<string, ISymbol> symbols = new Dictionary<string, ISymbol>();

        public int FieldCount
        {
            get { return fields.Length; }
            set { Array.Resize(ref fields, value); }
        }

        public string get_Field(int index) { return fields[index]; }
        public void set_Field(int index, string field) { fields[index] = field; }

        public void AddValue(string Value, string Heading, ISymbol Symbol)
        {
            if (!values.Contains(Value)) values.Add(Value);
            headings[Value] = Heading;
            symbols[Value] = Symbol;
            labels[Value] = Value;
        }

        public string get_Label(string fieldValue) { return labels[fieldValue]; }
        public void set_Label(string fieldValue, string label) { labels[fieldValue] = label; }
        public ISymbol get_Symbol(string fieldValue) { return symbols[fieldValue]; }
        public void set_Symbol(string fieldValue, ISymbol symbol) { symbols[fieldValue] = symbol; }
        public ISymbol DefaultSymbol { get; set; }
        public string DefaultLabel { get; set; }
        public bool UseDefaultSymbol { get; set; }
    }

    /// <summary>
    /// A layer file: Save writes a description of the layer to the file and keeps the layer in memory for this
    /// process; Open gives a copy of a layer saved to that file.
    /// </summary>
    [Guid("AB7CDF6D-8C9F-40B6-8D5A-7FDEBC16B809")]
    public class LayerFileClass : ILayerFile
    {
        private static readonly Dictionary<string, ILayer> Saved = new Dictionary<string, ILayer>();
        private string path;

        public ILayer Layer { get; private set; }

        public void New(string Filename)
        {
            path = Path.GetFullPath(Filename);
            Layer = null;
        }

        public void Open(string Filename)
        {
            path = Path.GetFullPath(Filename);
            ILayer layer;
            lock (Saved)
            {
                // A layer file opens only if this same process saved it, so a file written
                // elsewhere throws here, while ArcObjects reads the layer from any layer file on
                // disk.
                if (!File.Exists(path) || !Saved.TryGetValue(path, out layer)) throw new COMException("Cannot open layer file " + Filename);
            }
            var featureLayer = layer as FeatureLayerClass;
            Layer = featureLayer != null ? featureLayer.Copy() : layer;
        }

        public void ReplaceContents(ILayer Layer) { this.Layer = Layer; }

        public void Close() { path = null; }

        public void Save()
        {
            var featureLayer = Layer as IFeatureLayer;
            var dataset = featureLayer == null ? null : featureLayer.FeatureClass as IDataset;
            var workspace = dataset is FeatureClassImpl ? ((FeatureClassImpl)dataset).Workspace : null;
            // The file gets three text lines describing the layer, not a layer document that
            // ArcMap could read back.
            File.WriteAllText(path, "Layer=" + Layer.Name + Environment.NewLine +
                "FeatureClass=" + (dataset == null ? "" : dataset.Name) + Environment.NewLine +
                "Workspace=" + (workspace == null ? "" : workspace.PathName) + Environment.NewLine);
            lock (Saved) Saved[path] = Layer;
        }
    }

    /// <summary>Gives the local map cache folder (under the temp folder), created on Connect.</summary>
    [Guid("AB7CDF6D-8C9F-40B6-8D5A-7FDEBC16B80A")]
    public class MapCookerClass : IMapCooker
    {
        public string Path { get { return System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ArcObjectsStandIn", "MapCacheV1"); } }
        public void Connect(object cacheInfo, object tileCacheInfo, IMap pMap) { Directory.CreateDirectory(Path); }
    }
}
