/*
 * Manages the ArcMap layers this add-in shows: the WMTS base imagery and VISNAV layers, the
 * in-memory feature layers for catalog items, source package items and RPM polygons, and the WFS
 * inclusion-area layer. The fetch methods pass requests to the WFS, GeoServer and source package
 * services, and their results are written into the in-memory layers. The constructor subscribes to
 * login and logout messages. Login builds a fresh featureLayerWorkspace, loads the source package
 * and its version when that mode is on, then adds the base WMTS layer. The version must be set
 * before the base layer is built, because it goes into the layer's dimensions. Logout removes the
 * add-in's layers.
 */
using WeltaTo.ArcGisUtility;
using WeltaTo.ImageConnect.Layers;
using WeltaTo.ImageConnect.Models;
using WeltaTo.ImageConnect.View;
using WeltaTo.ImageConnect.ViewModel;
using WeltaTo.OGCUtility;
using WeltaTo.OGCUtility.OGC;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.CatalogUI;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using GalaSoft.MvvmLight.Messaging;
using CommonServiceLocator;
using Microsoft.Runtime.CompilerServices;
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.GISClient;
using System.Net;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Threading;

namespace WeltaTo.ImageConnect.Services
{    
    /// <summary>
    /// One instance holds the per-session layer state. featureLayerWorkspace stays null until the
    /// first LOGGED_IN message, so the methods that null-check it do nothing before login.
    /// </summary>
    public class LayerApplicationService
    {
        private static readonly log4net.ILog logger = AddInLogging.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Identifier that must appear in the WMTS capabilities before CreateBaseWmtsLayer
        /// connects; it is also sent as LAYERNAME.
        /// </summary>
        public const string WmtsBaseLayerName = "WeltaTo:ImageryTileService";        

        /// <summary>
        /// Tile matrix set assigned to both the base and the VISNAV WMTS layers after they connect.
        /// </summary>
        public const string DefaultTileMatrixSet = "EPSG:3857";

        // Code in ImageConnectTocSupportClass uses the layer's Name property to recognize legends, so this value must not
        // be reused for any other custom layers.
        public const string WmtsVisnavLayerName = "WeltaTo:VisnavLC";

        // Scale at which the imagery service stops returning results.
        public const double MinimumVisnavScale = 300000;
        
        /// <summary>
        /// Each value is cast to double and stored in ILayerPosition.LayerWeight; within this class
        /// only Visnav and BaseWmts are assigned. The weights let ArcMap order the layers when
        /// InsertLayer is called with autoArrange set.
        /// </summary>
        public enum LayerWeights
        {
            Rpm = 200,
            CatalogPolygons = 201,
            Visnav = 205,
            DefaultImageGroup = 210,
            AdditionalImageGroup = 220,
            BaseWmts = 230
        }

        /// <summary>
        /// Created in OnLoggedInReceived and replaced on every login; it owns the default item,
        /// source package item and RPM polygon layers. Logout removes those layers from the map but
        /// keeps this reference.
        /// </summary>
        private FeatureLayerMemoryWorkspace featureLayerWorkspace = null;

        /// <summary>
        /// The login handler races the two source package fetches against a delay of this length
        /// (15 seconds). The field is public and writable, so it must be set before the LOGGED_IN
        /// message arrives to take effect.
        /// </summary>
        public TimeSpan LoadSourcePackageTimeout = new TimeSpan(0, 0, 15);
        /// <summary>
        /// Map scales at or below this value count as within fetch scale; both thresholds are
        /// computed once in the constructor and never change.
        /// </summary>
        public readonly double FetchThresholdScale;
        public readonly double FetchRpmThresholdScale;
        /// <summary>
        /// Tile level of detail passed to MapScale to derive FetchThresholdScale.
        /// </summary>
        private readonly int TILE_DETAIL_THRESHOLD = 13;
        /// <summary>
        /// One level finer than TILE_DETAIL_THRESHOLD, which gives the RPM threshold described at
        /// the constructor.
        /// </summary>
        private readonly int RPM_POLYGON_DETAIL_THRESHOLD = 14;
        private readonly double SCREEN_DPI = 90.714285714285708;

        /// <summary>
        /// Profile used by FetchAllCatalogItems and FetchRpmPolygonItems, whether or not source
        /// package mode is on.
        /// </summary>
        private readonly string FETCH_ALL_FEATURE_PROFILE = "Default_Profile";

        private readonly IOGCWFSService ogcWfsService;
        private readonly IGeoServerService gsService;
        private readonly ISourcePackageService sourcePkgService;
        /// <summary>
        /// Becomes true on the first insertion of the RPM layer and is never reset, so the hidden
        /// initial state applies once per service instance, across logins.
        /// </summary>
        private bool rpmLayerAdded = false;

        /// <summary>
        /// Set by AddInclusionAreaLayer and used as the project filter literal in
        /// FetchInclusionAreaItems; null until that method runs.
        /// </summary>
        public string InclusionAreaProjectId { get; private set; }
        /// <summary>
        /// Set only after a successful source package login, and read by CreateBaseWmtsLayer for
        /// the mosaicVersion dimension. A failed login or a logout does not clear it.
        /// </summary>
        public int? SourcePackageVersion { get; private set; }

        /// <summary>
        /// Overwritten by every call to CreateVisnavWmtsLayer or CreateBaseWmtsLayer, so it holds
        /// the capabilities from whichever layer was built last.
        /// </summary>
        public IWMTSServiceDescription WMTSServiceDescription = null;               

        /// <summary>
        /// Stores the three services, computes the scale thresholds and subscribes to the login and
        /// logout messages; the subscriptions stay active until Unregister is called.
        /// </summary>
        public LayerApplicationService(IOGCWFSService ogcWfsService, IGeoServerService gsService, 
            ISourcePackageService sourcePkgService)
        {
            logger.Info("LayerApplicationService constructor");

            this.ogcWfsService = ogcWfsService;
            this.gsService = gsService;
            this.sourcePkgService = sourcePkgService;

            // MapScale is evaluated at latitude 0 for the given level. Each level halves the
            // ground resolution, so FetchRpmThresholdScale (level 14) is half of
            // FetchThresholdScale (level 13), and RPM polygons require the map to be zoomed in
            // twice as far.
            FetchThresholdScale = Microsoft.MapPoint.TileSystem.MapScale(0, TILE_DETAIL_THRESHOLD, SCREEN_DPI);
            FetchRpmThresholdScale = Microsoft.MapPoint.TileSystem.MapScale(0, RPM_POLYGON_DETAIL_THRESHOLD, SCREEN_DPI);

            // The delegates are kept in fields so they stay referenced for the life of the
            // service; MVVM Light's Messenger holds registered actions only weakly.
            onLoggedInAction = (msg) => OnLoggedInReceived(msg);
            // The LOGGED_IN message carries a dispatcher, but OnLoggedInReceived ignores the
            // payload.
            Messenger.Default.Register<NotificationMessage<System.Windows.Threading.Dispatcher>>(
                this, NotificationTokens.LOGGED_IN, onLoggedInAction);
            onLoggedOutAction = (msg) => OnLoggedOutReceived(msg);
            Messenger.Default.Register<string>(this, NotificationTokens.LOGGED_OUT, onLoggedOutAction);
        }

        /// <summary>
        /// Removes every registration this instance made, so neither the login handler nor the
        /// logout handler fires afterwards.
        /// </summary>
        public void Unregister()
        {
            Messenger.Default.Unregister(this);
        }

        /// <summary>
        /// Builds the WMTS endpoint plus a single ConnectId pair. With endpoint E and ConnectId
        /// "abc" the result is "E?ConnectId=abc"; a null ConnectId gives "E?ConnectId=".
        /// </summary>
        public static string GetCapabilitiesUrl
        {
            get
            {
                var qs = new Dictionary<string, string>();
                qs["ConnectId"] = ConnectionSettingsViewModel.ConnectId;
                return ConnectionSettingsViewModel.ServiceEndpointWMTS + '?' + string.Join("&",
                    qs.Select(p => p.Key + "=" + p.Value));
            }
        }

        /// <summary>
        /// A smaller scale denominator means the map is zoomed further in, so this is true once the
        /// map reaches the tile-level threshold. Any exception while reading the focus map's scale
        /// yields false.
        /// </summary>
        public bool WithinFetchScale { 
            get{
                try {
                    return ArcMap.Document.FocusMap.MapScale <= this.FetchThresholdScale;
                } catch (Exception) {
                    return false;
                }
            }
        }
        /// <summary>
        /// Same test as WithinFetchScale against the stricter RPM threshold, which is half as
        /// large; any exception yields false.
        /// </summary>
        public bool WithinRpmFetchScale
        {
            get
            {
                try
                {
                    return ArcMap.Document.FocusMap.MapScale <= this.FetchRpmThresholdScale;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// True only when the workspace and the RPM layer both exist, the focus map contains the
        /// layer and the layer's Visible flag is set. The checks short-circuit, so a missing
        /// workspace returns false without touching the map.
        /// </summary>
        internal bool RpmLayerVisible()
        {
            if (featureLayerWorkspace != null
                && featureLayerWorkspace.RpmPolygonsLayer != null
                && featureLayerWorkspace.RpmPolygonsLayer.Layer != null
                && ArcGisUtility.Utility.MapHasLayer(ArcMap.Document.FocusMap, featureLayerWorkspace.RpmPolygonsLayer.Layer)
                && featureLayerWorkspace.RpmPolygonsLayer.Layer.Visible)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Hands the transactions straight to the GeoServer service; because of
        /// ConfigureAwait(false) the caller's continuation may resume on a thread-pool thread.
        /// </summary>
        public async Task<object> ExecuteWfsTransaction(IEnumerable<XElement> transactions, CancellationToken token)
        {
            return await gsService.ExecuteTransaction(transactions, token).ConfigureAwait(continueOnCapturedContext:false);
        }

        /// <summary>
        /// Creates the ArcGIS wrapper around the inclusion-area WFS layer once, adds it back to the
        /// focus map whenever the map no longer holds it, and renames it on every call. For
        /// example, project "P1" gives the name "Inclusion Areas (P1)". Also records the project id
        /// for later filtered fetches.
        /// </summary>
        internal ArcGisWfsLayer AddInclusionAreaLayer(string projectId)
        {
            InclusionAreaProjectId = projectId;
            if (gsService.InclusionAreaArcLayer == null)
            {
                // Field definitions are built from the WFS description before the wrapper is
                // created, so that the wrapper's feature class has them.
                gsService.InclusionAreaWfsLayer.FeatureClassFieldsFromDescription();

                gsService.InclusionAreaArcLayer = new ArcGisWfsLayer(gsService.InclusionAreaWfsLayer, "Inclusion Areas");
            }

            var map = ArcMap.Document.FocusMap;
            if (!ArcGisUtility.Utility.MapHasLayer(map, gsService.InclusionAreaArcLayer.Layer))
            {                                
                // The layer object is rebuilt before it is added back whenever the map no longer
                // contains it.
                gsService.InclusionAreaArcLayer.RecreateLayer();
                map.AddLayer(gsService.InclusionAreaArcLayer.Layer);
            }

            var layerName = string.Format("Inclusion Areas ({0})", projectId);
            gsService.InclusionAreaArcLayer.Layer.Name = layerName;
            // Refreshes the table of contents so the new name shows.
            ArcMap.Document.UpdateContents();

            return gsService.InclusionAreaArcLayer;
        }

        /// <summary>
        /// Returns null when there is no workspace or no RPM layer, and returns the layer as is
        /// when it is already in the map. Otherwise the layer is inserted at the top with
        /// autoArrange on.
        /// </summary>
        internal ILayer AddRpmPolygonsLayer()
        {
            if (featureLayerWorkspace == null
                || featureLayerWorkspace.RpmPolygonsLayer == null
                || featureLayerWorkspace.RpmPolygonsLayer.Layer == null)
            {
                return null;
            }

            var layer = featureLayerWorkspace.RpmPolygonsLayer.Layer;
            if (RpmLayerExists())
            {
                return layer;
            }

            // The first time we add this layer, set its initial state to be not checked in the TOC.
            if (!rpmLayerAdded)
            {
                // The layer and each of its legend groups are hidden, so the entry starts
                // unchecked in the table of contents. Later insertions keep whatever visibility
                // the layer object already has.
                layer.Visible = false;

                var legendInfo = layer as ILegendInfo;
                for (int groupIndex = 0; groupIndex < legendInfo.LegendGroupCount; groupIndex++)
                {
                    legendInfo.get_LegendGroup(groupIndex).Visible = false;
                }
            }

            var mapLayers = ArcMap.Document.FocusMap as IMapLayers;
            mapLayers.InsertLayer(layer, true, 0);
            rpmLayerAdded = true;

            return layer;
        }

        /// <summary>
        /// Deletes the first map layer whose name matches the RPM layer name; does nothing before
        /// login.
        /// </summary>
        internal void RemoveRpmPolygonsLayer()
        {
            if (featureLayerWorkspace != null)
            {
                TryDeleteLayer(FeatureLayerMemoryWorkspace.RPM_POLYGONS_LAYER_NAME);
            }
        }

        /// <summary>
        /// Writes the RPM features to the target workspace through the layer's export and returns
        /// its result; throws before login.
        /// </summary>
        internal bool ExportRpmPolygonsLayer(IWorkspace workspace, IFeatureDataset featureDataset, string featureClassName,
            ITrackCancel canceller)
        {
            if (featureLayerWorkspace == null)
            {
                throw new Exception("Cannot export RPM polygons because the RPM layer does not exist.");
            }
            return featureLayerWorkspace.RpmPolygonsLayer.ExportFeatureClass(workspace, featureDataset, featureClassName, canceller);
        }

        /// <summary>
        /// Inserts the default item layer at the top of the map, unless the map already holds it or
        /// no workspace or layer exists. The selection and filter are cleared first.
        /// </summary>
        internal void DisplaySelectedDefaultImageLayer()
        {
            if (featureLayerWorkspace != null)
            {
                var map = ArcMap.Document.FocusMap;
                var layer = featureLayerWorkspace.DefaultItemLayer.Layer;
                if (layer != null) // will not exist if no images in view to view
                {
                    // Do not add layer to Toc if it already exists
                    if (ArcGisUtility.Utility.MapHasLayer(map, layer))
                    {
                        return;
                    }

                    // It is possible for there to be an existing selected default image, which would cause
                    // the layer shown in the Toc to be grayed out.  Clearing it ensures that the user's 
                    // active selection in the list will be the displayed layer in the Toc.
                    ClearSelectedDefaultImageLayerId();

                    var mapLayers = map as IMapLayers;
                    mapLayers.InsertLayer(layer, true, 0);
                }
            }
        }

        /// <summary>
        /// Deletes the default item layer object through IMapLayers when it exists, without first
        /// checking that the map contains it.
        /// </summary>
        internal void RemoveSelectedDefaultImageLayer()
        {
            var mapLayers = ArcMap.Document.FocusMap as IMapLayers;
            if (featureLayerWorkspace != null &&
                featureLayerWorkspace.DefaultItemLayer != null &&
                featureLayerWorkspace.DefaultItemLayer.Layer != null)
            {
                mapLayers.DeleteLayer(featureLayerWorkspace.DefaultItemLayer.Layer);
            }
        }

        /// <summary>
        /// User has selected an item, arrange to add the image to the Toc.
        /// </summary>
        /// <param name="featureId"></param>
        internal void SetSelectedDefaultImageLayerId(string featureId)
        {
            // Visibility is switched on, and the one-element array limits the layer's definition
            // query to the chosen feature id.
            featureLayerWorkspace.DefaultItemLayer.Layer.Visible = true;
            featureLayerWorkspace.DefaultItemLayer.SetDefinitionQuery(new[] { featureId });
        }

        internal void ClearSelectedDefaultImageLayerId()
        {
            // A null query removes the filter so all loaded items show again; the selection is
            // then cleared as well.
            featureLayerWorkspace.DefaultItemLayer.SetDefinitionQuery(null);
            featureLayerWorkspace.DefaultItemLayer.ClearSelection();
        }

        /// <summary>
        /// Same checks as RpmLayerVisible without the visibility test.
        /// </summary>
        internal bool RpmLayerExists()
        {
            return featureLayerWorkspace != null &&
                featureLayerWorkspace.RpmPolygonsLayer != null &&
                featureLayerWorkspace.RpmPolygonsLayer.Layer != null &&
                ArcGisUtility.Utility.MapHasLayer(ArcMap.Document.FocusMap, featureLayerWorkspace.RpmPolygonsLayer.Layer);
        }

        /// <summary>
        /// The feature profile and the source package flag both come from connection settings, and
        /// raster-returned items are requested (showRasterReturned true). The layer's visible
        /// extent and pixel size are passed through unchanged.
        /// </summary>
        internal async Task<IEnumerable<CatalogFeature>> FetchDefaultCatalogItems(IEnvelope envelope, int width, int height,
            CancellationToken token)
        {
            return await CreateFetchTask(FeatureProfile, ConnectionSettingsViewModel.SourcePackageChecked, 
                envelope, width, height, showRasterReturned: true, token: token).ConfigureAwait(continueOnCapturedContext:false);
        }

        /// <summary>
        /// Always uses Default_Profile with no mosaic identifier and no raster-returned filter,
        /// whatever the source package setting.
        /// </summary>
        internal async Task<IEnumerable<CatalogFeature>> FetchAllCatalogItems(IEnvelope envelope, int width, int height,
            CancellationToken token)
        {
            return await CreateFetchTask(FETCH_ALL_FEATURE_PROFILE, false, envelope, width, height, null, token).ConfigureAwait(continueOnCapturedContext:false);
        }

        /// <summary>
        /// Fetches the whole source package; see CreateFetchSourcePackageContentsTask.
        /// </summary>
        internal async Task<IEnumerable<CatalogFeature>> FetchSourcePackageCatalogItems(CancellationToken token)
        {
            return await CreateFetchSourcePackageContentsTask(token).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Requests RPM polygons for the extent; CreateFetchRpmPolygonsTask caps the result at
        /// 10000 features.
        /// </summary>
        internal async Task<IEnumerable<RPMFeature>> FetchRpmPolygonItems(IEnvelope envelope, int width, int height,
            CancellationToken token)
        {
            return await CreateFetchRpmPolygonsTask(FETCH_ALL_FEATURE_PROFILE, envelope, width, height, token).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Builds an optional bounding box and an optional attribute filter, then asks the
        /// inclusion-area WFS layer for matching features. A null envelope leaves the spatial bound
        /// null.
        /// </summary>
        internal async Task<XElement> FetchInclusionAreaItems(IEnvelope envelope, bool filterOnProjectId, CancellationToken token)
        {
            LatLonBoundingBox latLonBounds = null;
            if (envelope != null)
            {
                latLonBounds = new LatLonBoundingBox(envelope.XMin, envelope.XMax, envelope.YMin, envelope.YMax);
            }

            // optional CONNECT_ID filter
            PropertyIsEqualTo connectIdFilter = null;
            if (ConnectionSettingsViewModel.ConnectId != null)
            {
                connectIdFilter = new PropertyIsEqualTo()
                {
                    ValueReference = "dg:connect_id",
                    Literal = ConnectionSettingsViewModel.ConnectId
                };
            }

            // optional project id filter
            PropertyIsEqualTo projectIdFilter = null;
            if (filterOnProjectId)
            {
                projectIdFilter = new PropertyIsEqualTo()
                {
                    ValueReference = "dg:project_id",
                    Literal = InclusionAreaProjectId
                };
            }

            // Combines the optional filters. With both present they are joined by And; with one
            // present it is used alone; with neither the filter stays null. For example, ConnectId
            // "c1" with project "p7" gives And(connect_id = c1, project_id = p7).
            FilterClause postSpatialFilter = null;
            if (connectIdFilter != null && projectIdFilter != null)
            {
                postSpatialFilter = new And()
                {
                    FilterClauses = new List<FilterClause> { connectIdFilter, projectIdFilter }
                };
            }
            else if (connectIdFilter != null)
            {
                postSpatialFilter = connectIdFilter;
            }
            else if (projectIdFilter != null)
            {
                postSpatialFilter = projectIdFilter;
            }

            return await gsService.InclusionAreaWfsLayer.GetFeatures(latLonBounds, postSpatialFilter, token).ConfigureAwait(continueOnCapturedContext:false);
        }


        /// <summary>
        /// Downloads inclusion areas matching the filter into a new feature class in the given
        /// workspace and returns it.
        /// </summary>
        internal async Task<IFeatureClass> FetchInclusionAreaItemsToFeatureClass(IFeatureWorkspace workspace,
            IFeatureDataset featureDataset, string featureClassName, Filter filter)
        {
            return await gsService.InclusionAreaWfsLayer.DownloadToFeatureClass(workspace, featureDataset, featureClassName, filter).ConfigureAwait(continueOnCapturedContext:false);
        }

        /// <summary>
        /// Does nothing until AddInclusionAreaLayer has created the ArcGIS layer.
        /// </summary>
        internal void ClearInclusionLayer()
        {
            if (gsService.InclusionAreaArcLayer != null)
            {
                // Clearing the InclusionAreaLayer will remove all the interior rings ( holes )
                gsService.InclusionAreaArcLayer.ClearFeatures();
            }
        }

        /// <summary>
        /// Merges a WFS feature collection into the existing ArcGIS layer; does nothing when that
        /// layer has not been created.
        /// </summary>
        internal void UpdateInclusionAreaLayer(XElement featureCollection)
        {
            if (gsService.InclusionAreaArcLayer != null)
            {
                gsService.InclusionAreaArcLayer.MergeFeatures(featureCollection);
            }
        }

        /// <summary>
        /// Deletes every feature layer in the focus map that carries an ArcGisWfsLayer extension,
        /// not only the inclusion-area layer. It then drops the WFS layer reference on the
        /// GeoServer service, while InclusionAreaArcLayer itself is left set.
        /// </summary>
        internal void RemoveInclusionAreaLayer()
        {
            var map = ArcMap.Document.FocusMap;
            foreach (ILayer layer in ArcGisUtility.Utility.FindLayerByType<IFeatureLayer>(map))
            {
                var extension = ArcGisUtility.Utility.GetLayerExtension<ArcGisWfsLayer>(layer);
                if (extension != null)
                {
                    map.DeleteLayer(layer);
                }
            }
            if (gsService != null)
            {
                gsService.InclusionAreaWfsLayer = null;
            }
        }

        /// <summary>
        /// Appends the items to the default item layer without clearing it first;
        /// DeleteCatalogItemsFromInMemoryGDB empties it. Errors are logged and reported, not
        /// rethrown.
        /// </summary>
        internal void AddCatalogItemsToInMemoryGDB(IEnumerable<CatalogFeature> catalogItems)
        {
            try
            {
                this.featureLayerWorkspace.DefaultItemLayer.AddItems(catalogItems);
            }
            catch (Exception exc)
            {
                logger.Error("Error occurred in adding catalog items for in memory workspace.", exc);
                AddInEnvironment.HandleICError("Error occurred in adding catalog items for in memory workspace", exc);
            }
        }

        internal void DeleteCatalogItemsFromInMemoryGDB()
        {
            this.featureLayerWorkspace.DefaultItemLayer.ClearItems();
        }

        /// <summary>
        /// Clears the layer before adding, so the RPM layer holds only the latest batch. Errors are
        /// logged and reported, not rethrown.
        /// </summary>
        internal void AddRpmPolygonsToInMemoryGDB(IEnumerable<RPMFeature> polygonItems)
        {
            try
            {
                featureLayerWorkspace.RpmPolygonsLayer.ClearItems();
                featureLayerWorkspace.RpmPolygonsLayer.AddItems(polygonItems);
            }
            catch (Exception exc)
            {
                logger.Error("Error occurred adding RPM polygons to in-memory workspace.", exc);
                AddInEnvironment.HandleICError("Error occurred adding RPM polygons to in-memory workspace", exc);
            }
        }

        /// <summary>
        /// Adds the base WMTS layer at most once, detecting an existing one by its extension rather
        /// than by its name. Exceptions from CreateBaseWmtsLayer reach the caller. After insertion
        /// the geography phase is redrawn and the table of contents is refreshed.
        /// </summary>
        public void AddBaseWmtsLayer()
        {
            var map = ArcMap.Document.FocusMap;
            if (FindBaseWmtsLayer(map) != null)
            {
                return;
            }

            var layer = CreateBaseWmtsLayer();            
            var maplayers = map as IMapLayers;
            maplayers.InsertLayer(layer as ILayer, true, 0);

            var activeView = map as IActiveView;
            activeView.PartialRefresh(esriViewDrawPhase.esriViewGeography, null, null);
            ArcMap.Document.UpdateContents();
        }

        /// <summary>
        /// WMTS does a drawphase that is too fine-grained when we only toggle TOC visibility.  Set toggle to true to replace the layer.
        /// </summary>
        /// <param name="visible"></param>
        public void DisplayVisnavLayer(bool visible)
        {
            var map = ArcMap.Document.FocusMap;
            var layer = FindVisnavLayer(map);

            // Visibility is handled by adding or deleting the whole layer rather than toggling its
            // Visible flag. Asking for a state the map is already in does nothing.
            if (visible)
            {
                if (layer != null)
                {
                    return;
                }

                var wmts = CreateVisnavWmtsLayer();
                var maplayers = map as IMapLayers;
                maplayers.InsertLayer(wmts as ILayer, true, 0);

                var activeView = map as IActiveView;
                activeView.PartialRefresh(esriViewDrawPhase.esriViewGeography, null, null);
                ArcMap.Document.UpdateContents();
            }
            else
            {
                if (layer != null)
                {
                    map.DeleteLayer(layer);
                }
            }
        }

        /// <summary>
        /// Returns the first table-of-contents layer whose DGWMTSLayerExtension has BaseLayer set,
        /// or null; layers without the extension are skipped.
        /// </summary>
        public ILayer FindBaseWmtsLayer(IMap map)
        {
            return ArcGisUtility.Utility.EnumerateTOCLayers(map).FirstOrDefault(l =>
            {
                var ext = ArcGisUtility.Utility.GetLayerExtension<DGWMTSLayerExtension>(l);
                return ext == null ? false : ext.BaseLayer;
            });
        }

        /// <summary>
        /// Returns the first table-of-contents layer whose DGWMTSLayerExtension has VisnavLayer
        /// set, or null.
        /// </summary>
        public ILayer FindVisnavLayer(IMap map)
        {
            return ArcGisUtility.Utility.EnumerateTOCLayers(map).FirstOrDefault(l =>
            {
                var ext = ArcGisUtility.Utility.GetLayerExtension<DGWMTSLayerExtension>(l);
                return ext == null ? false : ext.VisnavLayer;
            });
        }

        /// <summary>
        /// Connects in two steps. OpenEx reads the capabilities and the VISNAV identifier is looked
        /// up among the advertised layers, compared case-insensitively. The same property set, now
        /// with LAYERNAME, then connects a new WMTS layer. Each failure throws. Credentials are
        /// sent only when the checkbox is on and both the user name and the password are non-null.
        /// </summary>
        public IWMTSLayer CreateVisnavWmtsLayer()
        {
            string wmtsUri = GetCapabilitiesUrl;
            IPropertySet pset = new PropertySetClass();
            pset.SetProperty("URL", wmtsUri);
            pset.SetProperty("VERSION", "1.0.0");
            pset.SetProperty("HIDEUSERPROPERTY", false);

            // Only authenticate if in IDAHO mode, otherwise rely on the user to have a cached AGS login
            if (ConnectionSettingsViewModel.EnableCredentialsChecked && ConnectionSettingsViewModel.Username != null
                && ConnectionSettingsViewModel.Password != null)
            {
                pset.SetProperty("USER", ConnectionSettingsViewModel.Username);
                pset.SetProperty("PASSWORD", ConnectionSettingsViewModel.Password);
            }

            var connName = new WMTSConnectionNameClass();
            ((IWMTSConnectionName)connName).ConnectionProperties = pset;
            WMTSServiceDescription = ((IWMTSConnectionName)connName).OpenEx(null) as IWMTSServiceDescription;
            if (WMTSServiceDescription == null)
            {
                throw new Exception("Could not connect to WMTS service.");
            }
            // Sanity check to make sure we got the one we want
            bool found = false;
            for (int i = 0; i < WMTSServiceDescription.LayerDescriptionCount; i++)
            {
                var desc = WMTSServiceDescription.get_LayerDescription(i);
                if (String.Compare(desc.Identifier, WmtsVisnavLayerName, true) == 0)
                {
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                throw new Exception("WMTS service does not advertise the expected VISNAV layer \"WeltaTo:VisnavLC\".  You may not have permission to use it.");
            }
                        
            // LAYERNAME is added to the same property set, so the second connection also carries
            // the URL, the version and any credentials.
            pset.SetProperty("LAYERNAME", WmtsVisnavLayerName);
            connName = new WMTSConnectionNameClass();
            ((IWMTSConnectionName)connName).ConnectionProperties = pset;
            IWMTSLayer layer = new WMTSLayerClass();
            if (!layer.Connect(connName as IName))
            {
                throw new Exception("Could not create WMTS item.  URL=" + GetCapabilitiesUrl);
            }

            // Set after Connect, on the connected layer.
            layer.TileMatrixSet = DefaultTileMatrixSet;

            var isupport = layer as ILayer;
            isupport.Visible = true;
            isupport.Name = "VISNAV";
            // ArcMap hides the layer when the map is zoomed out beyond 1:300000.
            isupport.MinimumScale = MinimumVisnavScale;

            var lp = isupport as ILayerPosition;
            lp.LayerWeight = (double)LayerWeights.Visnav;

            // Store some extra properties on the layer
            var extensions = layer as ILayerExtensions;
            // The extension marks the layer so that FindVisnavLayer and RemoveWmtsLayers find it
            // even if the user renames it.
            var dgExtension = new DGWMTSLayerExtension();
            dgExtension.VisnavLayer = true;
            extensions.AddExtension(dgExtension);

            return layer; 
        }

        /// <summary>
        /// Same two-step connection as CreateVisnavWmtsLayer, with two differences. The URL also
        /// carries layerFormat=image%2Fjpeg, the percent-encoded form of image/jpeg. The layer gets
        /// dimensions chosen by source package mode, so SourcePackageVersion must be set beforehand
        /// to be included.
        /// </summary>
        public IWMTSLayer CreateBaseWmtsLayer()
        {
            string wmtsUri = GetCapabilitiesUrl;
            wmtsUri = OgcUtility.UriSetQueryParameter(wmtsUri, "layerFormat", "image%2Fjpeg");
            IPropertySet pset = new PropertySetClass();
            pset.SetProperty("URL", wmtsUri);
            pset.SetProperty("VERSION", "1.0.0");
            pset.SetProperty("HIDEUSERPROPERTY", false);

            // Only authenticate if in IDAHO mode, otherwise rely on the user to have a cached AGS login
            if (ConnectionSettingsViewModel.EnableCredentialsChecked && ConnectionSettingsViewModel.Username != null
                && ConnectionSettingsViewModel.Password != null)
            {
                pset.SetProperty("USER", ConnectionSettingsViewModel.Username);
                pset.SetProperty("PASSWORD", ConnectionSettingsViewModel.Password);
            }

            var connName = new WMTSConnectionNameClass();
            ((IWMTSConnectionName)connName).ConnectionProperties = pset;
            WMTSServiceDescription = ((IWMTSConnectionName)connName).OpenEx(null) as IWMTSServiceDescription;
            if (WMTSServiceDescription == null)
            {
                throw new Exception("Could not connect to WMTS service.");
            }
            // Sanity check to make sure we got the one we want
            bool found = false;
            for (int i = 0; i < WMTSServiceDescription.LayerDescriptionCount; i++)
            {
                var desc = WMTSServiceDescription.get_LayerDescription(i);
                if (String.Compare(desc.Identifier, WmtsBaseLayerName, true) == 0)
                {
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                throw new Exception("WMTS service does not advertise expected layer \"WeltaTo:ImageryTileService\".");
            }

            pset.SetProperty("LAYERNAME", WmtsBaseLayerName);
            connName = new WMTSConnectionNameClass();
            ((IWMTSConnectionName)connName).ConnectionProperties = pset;
            IWMTSLayer layer = new WMTSLayerClass();
            if (!layer.Connect(connName as IName))
            {
                throw new Exception("Could not create WMTS item.  URL=" + GetCapabilitiesUrl);
            }

            layer.TileMatrixSet = DefaultTileMatrixSet;

            // Establish view mode based on whether we are using a source pkg or not.

            var dimensions = new PropertySetClass();
            // Outside source package mode only the profile is set. In source package mode the
            // mosaic GUID goes in the "D" format (hyphenated hex), and mosaicVersion is added only
            // when a version is known; for example, version 3 is sent as "3".
            if (!ConnectionSettingsViewModel.SourcePackageChecked)
            {
                dimensions.SetProperty("featureProfile", "Global_Currency_Profile");
            }
            else
            {
                dimensions.SetProperty("featureProfile", "Mapmaker_Profile_Vector");
                dimensions.SetProperty("mosaicIdentifier", ConnectionSettingsViewModel.MosaicIdGuid.ToString("D"));
                if (this.SourcePackageVersion != null)
                {
                    dimensions.SetProperty("mosaicVersion", this.SourcePackageVersion.ToString());
                }
            }
            layer.Dimensions = dimensions;

            var isupport = layer as ILayer;
            isupport.Visible = true;
            isupport.Name = "WeltaTo Default Tiled Imagery (WMTS)";
            var lp = isupport as ILayerPosition;
            lp.LayerWeight = (double)LayerWeights.BaseWmts;

            // Store some extra properties on the layer
            var extensions = layer as ILayerExtensions;
            var dgExtension = new DGWMTSLayerExtension();
            dgExtension.BaseLayer = true;
            extensions.AddExtension(dgExtension);

            return layer;
        }

        /// <summary>
        /// Chooses the configured profile for the current mode each time it is read.
        /// </summary>
        private string FeatureProfile
        {
            // True indicates mapmaker mode, false is IDAHO
            get
            {
                return ConnectionSettingsViewModel.SourcePackageChecked ? ConnectionSettingsViewModel.FeatureProfileSourcePackage
                    : ConnectionSettingsViewModel.FeatureProfileStandard;
            }
        }

        /// <summary>
        /// Create a task to fetch catalog images.
        /// </summary>
        /// <param name="featureProfile"></param>
        /// <param name="useSourcePackage"></param>
        /// <param name="envelope"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        private async Task<IEnumerable<CatalogFeature>> CreateFetchTask(string featureProfile, bool useSourcePackage, IEnvelope envelope, int width, int height,
            bool? showRasterReturned, CancellationToken token)
        {
            if (useSourcePackage)
            {
                return await ogcWfsService.FetchCatalogItemsAsync(featureProfile, showRasterReturned, ConnectionSettingsViewModel.MaximumWFSFeatures,
                    envelope, width, height, mosaicIdentifier: ConnectionSettingsViewModel.MosaicIdGuid,
                    cuttobbox: null,
                    token: token).ConfigureAwait(continueOnCapturedContext:false);
            }
            else
            {
                return await ogcWfsService.FetchCatalogItemsAsync(featureProfile, showRasterReturned, ConnectionSettingsViewModel.MaximumWFSFeatures,
                    envelope, width, height, mosaicIdentifier:null, cuttobbox:null, token:token).ConfigureAwait(continueOnCapturedContext:false);
            }
        }

        /// <summary>
        /// Create a task to get the source package version.  This is needed so that when we get the WMTS capabilities,
        /// we can provide the version in the URI to the server correctly.
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        private async Task<SourcePackageVersion> CreateFetchSourcePackageVersionTask(NetworkCredential credential, CancellationToken token)
        {
            return await this.sourcePkgService.FetchSourcePackageVersion(ConnectionSettingsViewModel.ConnectId,
                ConnectionSettingsViewModel.MosaicIdGuid, credential, token).ConfigureAwait(continueOnCapturedContext:false);
        }

        /// <summary>
        /// Create a task to fetch source package features.  (The legacy service supports fetch by source package GUID.)
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        private async Task<IEnumerable<CatalogFeature>> CreateFetchSourcePackageContentsTask(CancellationToken token)
        {
            if (!ConnectionSettingsViewModel.SourcePackageChecked)
            {
                throw new Exception("Fetching source package but no source package ID specified.");
            }

            return await ogcWfsService.FetchCatalogItemsAsync(ConnectionSettingsViewModel.FeatureProfileSourcePackage, mosaicIdentifier: ConnectionSettingsViewModel.MosaicIdGuid,
                maxFeatures: null, bbox: null, width: null, height: null, showRasterReturned:null, cuttobbox: null, token: token).ConfigureAwait(continueOnCapturedContext:false);
        }

        /// <summary>
        /// The feature limit is fixed at 10000 regardless of connection settings.
        /// </summary>
        private async Task<IEnumerable<RPMFeature>> CreateFetchRpmPolygonsTask(string featureProfile, IEnvelope envelope, int width, int height,
            CancellationToken token)
        {                
            return await ogcWfsService.FetchRPMPolygonsAsync(featureProfile, maxFeatures:10000, bbox:envelope, width:width, 
                height:height, cuttobbox:null, token:token).ConfigureAwait(continueOnCapturedContext:false);
        }

        /// <summary>
        /// Deletes at most one layer, the first one FindBaseWmtsLayer returns.
        /// </summary>
        private void RemoveBaseWMTSLayer()
        {
            // This layer can be more than one WMTS layer.
            var wmtsLayer = FindBaseWmtsLayer(ArcMap.Document.FocusMap);
            if (wmtsLayer != null)
                ArcMap.Document.FocusMap.DeleteLayer(wmtsLayer);
        }

        /// <summary>
        /// Adds the source package item layer with IMap.AddLayer; called only from the login
        /// handler, after the items have been loaded.
        /// </summary>
        private void AddAllFeaturesLayer()
        {
            AddInEnvironment.Map.AddLayer(featureLayerWorkspace.SourcePkgItemLayer.Layer);
        }

        /// <summary>
        /// Deletes the source package item layer by name; does nothing before login.
        /// </summary>
        private void RemoveAllFeaturesLayer()
        {
            if (this.featureLayerWorkspace != null)
            {
                TryDeleteLayer(FeatureLayerMemoryWorkspace.SOURCE_PKG_LAYER_NAME);
            }
        }

        /// <summary>
        /// Deletes the default item layer by name; does nothing before login.
        /// </summary>
        private void RemoveDefaultImageryLayer()
        {
            if (this.featureLayerWorkspace != null)
            {
                TryDeleteLayer(FeatureLayerMemoryWorkspace.DEFAULT_LAYER_NAME);
            }
        }

        /// <summary>
        /// Deletes every layer carrying DGWMTSLayerExtension, both base and VISNAV, then every
        /// group layer named "Additional Imagery" or "Default Imagery".
        /// </summary>
        private void RemoveWmtsLayers()
        {
            var map = ArcMap.Document.FocusMap;
            foreach (var layer in ArcGisUtility.Utility.FindLayerByExtension<DGWMTSLayerExtension>(map))
            {
                map.DeleteLayer(layer);
            }

            foreach (var group in ArcGisUtility.Utility.FindLayerByType<IGroupLayer>(map))
            {
                if (group.Name == "Additional Imagery"
                    || group.Name == "Default Imagery")
                {
                    map.DeleteLayer(group);
                    continue;
                }
            }
        }

        /// <summary>
        /// Deletes the first layer with this name from the add-in's map; no match means no change.
        /// </summary>
        private void TryDeleteLayer(string name)
        {
            int index;
            var layer = FindLayer(name, out index);
            if (layer != null)
            {
                AddInEnvironment.Map.DeleteLayer(layer);
            }
        }

        /// <summary>
        /// Looks for a layer of the given name in the MXD, because it is possible for two extensions to both manipulate Connect layers,
        /// thus preventing us from keeping references to the layers.  This downside of this method is that a user is free to change
        /// the name of any layer, and doing so will not be accounted for by this method, which might break something.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        private ILayer FindLayer(string name, out int index)
        {
            // A null UID enumerates all layer types and true descends into group layers, so index
            // counts positions in that flattened order; it is -1 when nothing matches.
            var layers = AddInEnvironment.Map.Layers[null, true];
            index = 0;
            ILayer layer;
            while ((layer = layers.Next()) != null)
            {
                if (layer.Name == name)
                {
                    return layer;
                }
                ++index;
            }
            index = -1;
            return null;
        }

        /// <summary>
        /// Each login replaces the workspace using the WFS service's default SRID. In source
        /// package mode, the contents and the version are fetched before anything is added to the
        /// map. Any failure there reports the error, sends SOURCE_PACKAGE_FETCHED and returns
        /// without adding the base layer.
        /// </summary>
        private void OnLoggedInReceived(NotificationMessage<System.Windows.Threading.Dispatcher> msg)
        {
            logger.Info("LayerApplicationService OnLoggedInReceived");
            featureLayerWorkspace = new FeatureLayerMemoryWorkspace(ogcWfsService.SRIDdefault);
            if (ConnectionSettingsViewModel.SourcePackageChecked)
            {
                // if we are using a source package, we need to perform this extra query step in order to get the
                // actual version of the source package (if user chose "latest").  This is necessary so that we can provide the WMTS URI
                // with a valid value for the version, otherwise content cannot be displayed.
                IEnumerable<CatalogFeature> catalogItems = null;
                try
                {
                    var cts = new CancellationTokenSource();
                    var sourcePkgTask = FetchSourcePackageCatalogItems(cts.Token);  // always fetch contents to populate features
                    
                    // This uses a fixed credential so we should be able to authenticate the call to fetch the SP version.  We may
                    // want to switch to using a credential provider so that we have the user's current credential
                    var sourcePkgVersionTask = CreateFetchSourcePackageVersionTask(ConnectionSettingsViewModel.Credential, cts.Token);

                    var timeoutTask = TaskEx.Delay(this.LoadSourcePackageTimeout);
                    // Reading .Result blocks the calling thread for up to
                    // LoadSourcePackageTimeout. WhenAll completes when both fetches finish or one
                    // faults; in the faulted case the .Result reads below throw an
                    // AggregateException, which the catch handles.
                    var firstCompletedTask = TaskEx.WhenAny(TaskEx.WhenAll(sourcePkgTask, sourcePkgVersionTask), timeoutTask).Result;
                    if (firstCompletedTask == timeoutTask)
                    {
                        throw new Exception("Loading source package timed out.  To load your source package try logging out then logging in again.");
                    }
                    catalogItems = sourcePkgTask.Result;
                    var sourcePkgVer = sourcePkgVersionTask.Result;
                    // An empty package is treated as an error, so no layer is added and
                    // SourcePackageVersion keeps its previous value.
                    if (catalogItems.Count() == 0)
                    {
                        throw new Exception(string.Format("No features found for source package {0}.  Source package ID may be invalid.", ConnectionSettingsViewModel.MosaicIdGuid));
                    }
                    SourcePackageVersion = sourcePkgVer.Version;
                    logger.Info("Source package version = " + SourcePackageVersion);
                }
                catch (Exception exc)
                {
                    AddInEnvironment.HandleICError("Exception while loading source package", exc);
                    // It is important to send this notification even if we fail otherwise the UI is stuck in busy state.
                    Messenger.Default.Send<string>(string.Empty, NotificationTokens.SOURCE_PACKAGE_FETCHED);
                    return;
                }

                // Runs only on success: the items are loaded, the layer is added and the map zooms
                // to the package before the base layer is built with the version just stored.
                featureLayerWorkspace.SourcePkgItemLayer.AddItems(catalogItems);
                AddAllFeaturesLayer();
                featureLayerWorkspace.SourcePkgItemLayer.ZoomTo();
            }
            AddBaseWmtsLayer();
            Messenger.Default.Send<string>(string.Empty, NotificationTokens.SOURCE_PACKAGE_FETCHED);

            // In mapmaker mode, we would add a full set of images to the TOC at this point, but we don't want that; we want
            // the default images to load on-demand as the user pans the map, so do not add them to TOC here.
        }
        
        /// <summary>
        /// Removes the add-in's layers in a fixed order. The RPM layer is removed only for
        /// government accounts, and the inclusion-area step also drops the WFS layer reference on
        /// the GeoServer service.
        /// </summary>
        private void OnLoggedOutReceived(string msg)
        {            
            if (ConnectionSettingsViewModel.IsGovernmentAccount)
            {
                RemoveRpmPolygonsLayer();
            }
            RemoveAllFeaturesLayer();
            RemoveDefaultImageryLayer();
            RemoveInclusionAreaLayer();
            RemoveWmtsLayers();
            RemoveBaseWMTSLayer();
        }

        /// <summary>
        /// Toggles visibility of source pkg layer depending on the map scale
        /// </summary>
        public void ToggleSourcePkgLayerVisibility()
        {
            if (!ConnectionSettingsViewModel.SourcePackageChecked)
                return;

            if (featureLayerWorkspace != null)
            {
                if (WithinFetchScale)
                {                    
                    featureLayerWorkspace.SourcePkgItemLayer.Layer.Visible = false;
                }
                else
                {
                    featureLayerWorkspace.SourcePkgItemLayer.Layer.Visible = true;
                            
                }
                ArcMap.Document.UpdateContents();
            }
        }

        
        /// <summary>
        /// Assigned in the constructor and passed to the Messenger; see the comment there.
        /// </summary>
        private Action<NotificationMessage<System.Windows.Threading.Dispatcher>> onLoggedInAction = null;
        private Action<string> onLoggedOutAction = null;
    }
}
