using WeltaTo.ArcGisUtility;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Geodatabase;

namespace WeltaTo.ImageConnect.Layers
{
    /// <summary>
    /// Maintain an in-memory feature class that is added to ArcMap
    /// </summary>
    public class FeatureLayerMemoryWorkspace
    {
        public static readonly string DEFAULT_LAYER_NAME = "WeltaTo Default Imagery";
        public static readonly string SOURCE_PKG_LAYER_NAME = "WeltaTo Source Package Contents";
        public static readonly string RPM_POLYGONS_LAYER_NAME = "RPM Change Detection Polygons";

        private const string TEMP_WORKSPACE_NAME = "DGICWorkspace";

        private readonly int SREF;    // Store the spatial reference, in the constructor, so it doesn't change

        /// <summary>
        /// Constructor
        /// Creates an in-memory workspace and feature class for temporarily storing layers from queries.
        /// </summary>
        /// <param name="srid">the spatial reference</param>
        public FeatureLayerMemoryWorkspace(int srid)
        {
            SREF = srid;
            IFeatureWorkspace workspace = ArcGisUtility.Utility.CreateInMemoryWorkspace(TEMP_WORKSPACE_NAME);

            // Create a feature class for default imagery layer and store it so it can be maintained.  
            // Use yellow rectangle for selected image footprint.
            IFeatureRenderer footprintRenderer = CreateSelectedImageRenderer() as IFeatureRenderer;
            DefaultItemLayer = new CatalogItemLayer(workspace, DEFAULT_LAYER_NAME, srid, footprintRenderer, footprintRenderer);

            ILayerEffects layerEffects = DefaultItemLayer.Layer as ILayerEffects;
            layerEffects.Transparency = 60;       // One time, after the layer has been created

            // Create layer for source package contents.
            IFeatureRenderer sourcePkgRenderer = CreateSourcePkgRenderer() as IFeatureRenderer;

            footprintRenderer = CreateSelectedImageRenderer() as IFeatureRenderer;

            // Layer for the source package contents
            SourcePkgItemLayer = new CatalogItemLayer(workspace, SOURCE_PKG_LAYER_NAME, srid, sourcePkgRenderer, footprintRenderer);

            // Create feature class for RPM polygons layer and store it so it can be maintained.  
            // Use yellow rectangle for selected image footprint.
            IFeatureRenderer rpmPolyRenderer = RPMPolygonLayer.CreateRpmPolygonRenderer() as IFeatureRenderer;
            footprintRenderer = CreateSelectedImageRenderer() as IFeatureRenderer;
            RpmPolygonsLayer = new RPMPolygonLayer(workspace, RPM_POLYGONS_LAYER_NAME, srid, rpmPolyRenderer, footprintRenderer);
        }

        /// <summary>
        /// Return the default imagery layer. The layer group will hold this layer
        /// </summary>
        public CatalogItemLayer DefaultItemLayer { get; set; }

        /// <summary>
        /// Return the source package layer. The layer group will hold this layer
        /// </summary>
        public CatalogItemLayer SourcePkgItemLayer { get; set; }

        /// <summary>
        /// Return the rpm polygons layer. The layer group will hold this layer
        /// </summary>
        public RPMPolygonLayer RpmPolygonsLayer { get; set; }

        private ISimpleRenderer CreateSourcePkgRenderer()
        {
            IRgbColor outlineColor = new RgbColorClass();
            outlineColor.Red = 40;
            outlineColor.Green = 138;
            outlineColor.Blue = 74; 
            IRgbColor feColor = new RgbColorClass();
            feColor.NullColor = true;
            return ArcGisUtility.Utility.CreateFillRenderer(feColor, outlineColor, 1.5);
        }

        private ISimpleRenderer CreateSelectedImageRenderer()
        {
            IRgbColor outlineColor = new RgbColorClass();
            outlineColor.Red = 153;
            outlineColor.Green = 153;
            outlineColor.Blue = 51;  // Darker yellow
            IRgbColor feColor = new RgbColorClass();
            // Bright yellow
            feColor.Red = 255;
            feColor.Green = 222;    // 222 is darker than 255
            feColor.Blue = 92;
            return ArcGisUtility.Utility.CreateFillRenderer(feColor, outlineColor, 2);  
        }
    }
}
