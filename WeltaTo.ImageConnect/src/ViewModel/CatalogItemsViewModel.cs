/*
 * Keeps the imagery catalog, RPM polygon and inclusion-area layers of the ArcMap focus map in step
 * with the visible extent. UpdateTheMap refuses nested calls and hands off to UpdateTheMapImpl.
 * That method projects the current extent to WGS-84, starts one fetch task through
 * LayerApplicationService for each requested RefreshLayers flag, and takes the results one at a
 * time until they are done or a shared timeout fires. Catalog results go through UpdateFeatures
 * into the default and additional lists, the in-memory geodatabase and two group layers of WMTS
 * layers, matched by feature id and screened by FilterLayer. The rpmLayerVisible and updateMapFlag
 * fields link a finished map refresh to the contents-changed handler, so an RPM layer that has
 * just become visible starts one RPM-only refresh.
 */
using WeltaTo.ArcGisUtility;
using WeltaTo.ImageConnect.View;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.GISClient;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.CatalogUI;
using WeltaTo.ImageConnect.Models;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using WeltaTo.ImageConnect.Layers;
using WeltaTo.ImageConnect.Services;
using log4net;
using WeltaTo.OGCUtility;
using RestSharp;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Linq;

namespace WeltaTo.ImageConnect.ViewModel
{
    public partial class CatalogItemsViewModel : ViewModelBase
    {
        private static readonly log4net.ILog logger = AddInLogging.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Group layer names used to find, create and delete the imagery group layers in the table
        /// of contents, so renaming them disconnects existing maps from this code.
        /// </summary>
        public const string AdditionalImagesGroupLayerName = "Additional Imagery";
        public const string DefaultImagesGroupLayerName = "Default Imagery";

        private ITransformEvents_Event transformEvents;
        private IActiveViewEvents_Event activeViewEvents;

        /// <summary>
        /// Every fetch, layer add and remove and in-memory geodatabase write goes through this
        /// service; it stays null when the constructor runs in design mode.
        /// </summary>
        public LayerApplicationService layerApplicationService;
        private Dispatcher mainThread;

        /// <summary>
        /// Compares catalog features when UpdateFeatures subtracts the default list from the full
        /// list to get the additional list.
        /// </summary>
        private CatalogItemComparer catalogItemComparer = new CatalogItemComparer();
        /// <summary>
        /// Full catalog result for the extent with DEM items removed; it is empty when additional
        /// imagery is turned off in the filter.
        /// </summary>
        private List<CatalogFeature> catalogItems = new List<CatalogFeature>();
        /// <summary>
        /// Default catalog items; these are the items written to the in-memory geodatabase and
        /// shown in the default imagery group.
        /// </summary>
        private List<CatalogFeature> catalogItemsDefault = new List<CatalogFeature>();
        /// <summary>
        /// The full list minus the default list; the additional imagery group layer is built from
        /// this.
        /// </summary>
        private List<CatalogFeature> catalogItemsAdditional = new List<CatalogFeature>();
        private List<RPMFeature> rpmPolygonItems = new List<RPMFeature>();

        /// <summary>
        /// Single deadline for every fetch started in one UpdateTheMapImpl run; when it expires,
        /// all pending fetches are cancelled through the shared token.
        /// </summary>
        public TimeSpan WfsRequestTimeout = new TimeSpan(0, 0, 30);
        public TimeSpan RpmTimeout = new TimeSpan(0, 0, 30);

        /// <summary>
        /// Last RPM layer visibility seen by OnActiveViewEventsContentsChanged; UpdateTheMapImpl
        /// fetches RPM polygons only while this is true.
        /// </summary>
        bool rpmLayerVisible = false;
        /// <summary>
        /// Set at the end of every UpdateTheMapImpl run that started at least one fetch, and
        /// cleared by the next contents-changed event, so only one RPM-only refresh follows each
        /// map update.
        /// </summary>
        bool updateMapFlag = false;
        /// <summary>
        /// Reentrancy guard for UpdateTheMap; reset in a finally block so an exception cannot leave
        /// it stuck.
        /// </summary>
        bool insideUpdateTheMap = false;
        private bool isBusy;
        private bool isBusyRPM;

        private Action<NotificationMessage<Dispatcher>> onLoggedInAction;
        private Action<string> onLoggedOutAction;

        /// <summary>
        /// The service is supplied by the caller; the login and logout handlers are subscribed on
        /// the view model's messenger under their notification tokens.
        /// </summary>
        public CatalogItemsViewModel(LayerApplicationService layerApplicationService)
        {
            // In the designer nothing is stored or registered, so the instance has no service and
            // receives no messages.
            if (IsInDesignMode)
            {
                return;
            }
            this.layerApplicationService = layerApplicationService;

            // The delegates are kept in fields so the same instances are passed to the messenger.
            this.onLoggedInAction = new Action<NotificationMessage<Dispatcher>>(this.OnLoggedInReceived);
            MessengerInstance.Register<NotificationMessage<Dispatcher>>(this, NotificationTokens.LOGGED_IN, this.onLoggedInAction);

            this.onLoggedOutAction = new Action<string>(this.OnLoggedOutReceived);
            MessengerInstance.Register<string>(this, NotificationTokens.LOGGED_OUT, this.onLoggedOutAction);
        }

        /// <summary>
        /// Removes every registration this instance holds on the default messenger.
        /// </summary>
        public void Unregister()
        {
            Messenger.Default.Unregister(this);
        }

        /// <summary>
        /// Bit flags naming which layer kinds a refresh should fetch; callers combine them, as
        /// OnVisibleBoundsUpdated does with all three.
        /// </summary>
        [Flags]
        private enum RefreshLayers
        {
            FinishedFeature = 0x01,
            Rpm = 0x02,
            InclusionArea = 0x04,
        }

        /// <summary>
        /// Setting a new list raises a change notification; EmptyCatalogItems clears the list in
        /// place instead.
        /// </summary>
        public List<CatalogFeature> CatalogItems
        {
            get
            {
                return this.catalogItems;
            }
            set
            {
                this.catalogItems = value;
                RaisePropertyChanged("CatalogItems");
            }
        }

        public List<CatalogFeature> CatalogItemsDefault
        {
            get
            {
                return this.catalogItemsDefault;
            }
            set
            {
                this.catalogItemsDefault = value;
                RaisePropertyChanged("CatalogItemsDefault");
            }
        }

        public List<CatalogFeature> CatalogItemsAdditional
        {
            get
            {
                return this.catalogItemsAdditional;
            }
            set
            {
                this.catalogItemsAdditional = value;
                RaisePropertyChanged("CatalogItemsAdditional");
            }
        }

        public List<RPMFeature> RpmPolygonItems
        {
            get
            {
                return this.rpmPolygonItems;
            }
            set
            {
                this.rpmPolygonItems = value;
            }
        }

        public XElement InclusionAreaFeatureCollection { get; private set; }

        /// <summary>
        /// Raises a change notification only when the value actually changes; IsBusyRPM below works
        /// the same way.
        /// </summary>
        public bool IsBusy
        {
            get { return this.isBusy; }
            set
            {
                if (this.isBusy == value)
                {
                    return;
                }

                this.isBusy = value;
                this.RaisePropertyChanged("IsBusy");
            }
        }

        public bool IsBusyRPM
        {
            get { return this.isBusyRPM; }
            set
            {
                if (this.isBusyRPM == value)
                {
                    return;
                }

                this.isBusyRPM = value;
                this.RaisePropertyChanged("IsBusyRPM");
            } 
        }

        /// <summary>
        /// The layer is added first so that the InclusionArea refresh that follows can find it
        /// among the table of contents layers and fetch features for it.
        /// </summary>
        public void AddInclusionAreaLayer(string projectId)
        {
            logger.Info("Adding inclusion area layer");

            layerApplicationService.AddInclusionAreaLayer(projectId);

            try
            {
                // Errors from the refresh, including a WMTS connection failure, are shown in a
                // message box instead of propagating to the caller.
                UpdateTheMap(null, RefreshLayers.InclusionArea);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public void UpdateFeatures()
        {
            try
            {
                // Refreshes only the catalog imagery for the current extent, showing any error in
                // a message box.
                UpdateTheMap(null, RefreshLayers.FinishedFeature);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// When the visible bounds change, all three layer kinds are refreshed, using the
        /// transformation that raised the event.
        /// </summary>
        private void OnVisibleBoundsUpdated(IDisplayTransformation sender, bool sizeChanged)
        {
            UpdateTheMap(sender, RefreshLayers.FinishedFeature | RefreshLayers.Rpm | RefreshLayers.InclusionArea);
        }

        /// <summary>
        /// A call made while another is still running returns immediately, so the layers it asked
        /// for are not refreshed by that call.
        /// </summary>
        private void UpdateTheMap(IDisplayTransformation trans, RefreshLayers refreshLayers)
        {
            if (insideUpdateTheMap)
                return;
            try
            {
                insideUpdateTheMap = true;
                UpdateTheMapImpl(trans, refreshLayers);
            }
            finally
            {
                insideUpdateTheMap = false;
            }
        }

        private void UpdateTheMapImpl(IDisplayTransformation trans, RefreshLayers refreshLayers)
        {
            ConnectionSettingsViewModel cvm = SimpleIoc.Default.GetInstance<ConnectionSettingsViewModel>();

            // Nothing is fetched until the connection settings report a successful login.
            if (!cvm.LogInChecked)
                return;

            // The filter view model and the source package layer are brought up to date before any
            // fetch, because both depend only on the current scale and settings.
            UpdateFilterImageryStatus();

            // Update "Source Package" WMS layer visibility
            layerApplicationService.ToggleSourcePkgLayerVisibility();

            // Callers that have no transformation pass null, and the focus map's screen
            // transformation is used instead.
            if (trans == null)
                trans = ((IActiveView)ArcMap.Document.FocusMap).ScreenDisplay.DisplayTransformation;

            tagRECT rect = trans.DeviceFrame;
            // Device frame size in pixels, for example left 0 and right 1280 gives a width of
            // 1280; it is sent with each fetch along with the extent.
            int screenWidth = Math.Abs(rect.left - rect.right);
            int screenHeight = Math.Abs(rect.top - rect.bottom);

            // FittedBounds is the extent in map coordinates; it is projected to WGS-84 because the
            // fetch queries require that coordinate system.
            IEnvelope filterEnv = trans.FittedBounds;

            // Determine the current map extent to use in the WFS request
            // We always need to query in EPSG:4326 (WGS-84) per the SOE's contract
            IEnvelope env = filterEnv.Project(WGS84Constants.WKID) as IEnvelope;

            // Update the DEM layer
            if (cvm.DemLayerToggledOn)
            {
                // The DEM layer is refreshed synchronously using the same projected extent and the
                // current map scale.
                double currentMapScale = ArcMap.Document.FocusMap.MapScale;
                DemLayerService.UpdateDemLayer(env, currentMapScale);
            }

            // Create our cancellation token
            var cancellationTokenSource = new CancellationTokenSource();
            // One token is shared by every fetch and the timeout, so cancelling it after a timeout
            // or after all fetches finish stops everything still pending.
            var cancellationToken = cancellationTokenSource.Token;
            var tasks = new List<Task>();

            // Add Tasks
            Task<IEnumerable<CatalogFeature>> fetchAllCatalogItemsTask = null;
            // Each task stays null when its layer kind is not requested or not allowed; the wait
            // loop tells tasks apart by reference against these variables.
            Task<IEnumerable<CatalogFeature>> fetchDefaultCatalogItemsTask = null;
            Task<IEnumerable<RPMFeature>> fetchRpmPolygonItemsTask = null;
            Task<XElement> fetchInclusionAreaItemsTask = null;


            // Default items are always fetched at fetch scale; the full list is fetched only when
            // the filter allows additional imagery or no filter window or model exists.
            if (refreshLayers.HasFlag(RefreshLayers.FinishedFeature))
            {
                if (layerApplicationService.WithinFetchScale)
                {
                    // Get the user filter
                    bool showAdditionalImagery = true;
                    ImageFilterWindow imageFilterWindow = ImageFilterWindow.GetImageFilterWindow();
                    if (imageFilterWindow != null)
                    {
                        FilterImagery filter = imageFilterWindow.ViewModel.Model;
                        showAdditionalImagery = (filter == null) || filter.ShowAdditionalImagery;
                    }
                    logger.Info("Additional imagery enabled:  " + showAdditionalImagery);

                    fetchDefaultCatalogItemsTask = layerApplicationService.FetchDefaultCatalogItems(env, screenWidth, screenHeight, cancellationToken);
                    tasks.Add(fetchDefaultCatalogItemsTask);

                    if (showAdditionalImagery)
                    {
                        fetchAllCatalogItemsTask = layerApplicationService.FetchAllCatalogItems(env, screenWidth, screenHeight, cancellationToken);
                        tasks.Add(fetchAllCatalogItemsTask);
                    }
                }
                else
                {
                    // Outside fetch scale, the lists are emptied and both imagery group layers are
                    // deleted, and the selected default image layer is removed.
                    EmptyCatalogItems();
                    // Just because we are not fetching does not mean that these selections should be removed
                    // We essentially deal with the concept of one layer at a time when moving between scales to avoid performance issues.
                    layerApplicationService.RemoveSelectedDefaultImageLayer();
                }
            }

            // RPM polygons apply only to government accounts; clearing that flag, as
            // OnActiveViewEventsItemDeleted does, turns this branch off.
            if (refreshLayers.HasFlag(RefreshLayers.Rpm) && ConnectionSettingsViewModel.IsGovernmentAccount)
            {
                if (layerApplicationService.WithinRpmFetchScale)
                {
                    // At RPM scale the layer is created if missing, but polygons are fetched only
                    // if the layer was last seen visible.
                    if (!layerApplicationService.RpmLayerExists())
                    {
                        layerApplicationService.AddRpmPolygonsLayer();
                    }
                    if (rpmLayerVisible)
                    {
                        fetchRpmPolygonItemsTask = layerApplicationService.FetchRpmPolygonItems(env, screenWidth, screenHeight, cancellationToken);
                        tasks.Add(fetchRpmPolygonItemsTask);
                    }
                }
                else
                {
                    // We don't want to clear RPM items because there is a menu item to allow the user to delete RPM items run on demand
                    layerApplicationService.RemoveRpmPolygonsLayer();
                }
            }

            // The inclusion area fetch runs at most once, and only when some table of contents
            // layer carries the WFS layer extension.
            if (refreshLayers.HasFlag(RefreshLayers.InclusionArea))
            {
                // ESRI requires (via throwing an exception) that we cannot do this inside an edit session
                if (ArcMap.Editor.EditState != esriEditState.esriStateNotEditing)
                {
                    logger.Info("Not updating inclusion area layer because edit session active");
                }
                else
                {
                    // But only if the layer is added
                    ArcGisWfsLayer arcGisWfsLayer;
                    foreach (ILayer rootLayer in ArcGisUtility.Utility.EnumerateTOCLayers(ArcMap.Document.FocusMap))
                    {
                        arcGisWfsLayer = ArcGisUtility.Utility.GetLayerExtension<ArcGisWfsLayer>(rootLayer);
                        if (arcGisWfsLayer != null)
                        {
                            fetchInclusionAreaItemsTask = layerApplicationService.FetchInclusionAreaItems(env, true, cancellationToken);
                            tasks.Add(fetchInclusionAreaItemsTask);
                            break;
                        }
                    }
                }
            }

            // When nothing was requested or allowed, the method returns without refreshing table
            // windows, redrawing, or setting updateMapFlag.
            if (tasks.Count == 0)
                return;

            // Add a timeout
            Task timeoutTask = TaskEx.Delay(WfsRequestTimeout, cancellationToken);
            // The timeout joins the wait list so it can win the WhenAny race like any other task.
            tasks.Add(timeoutTask);

            // Wait until a set of tasks completes or we hit a timeout
            bool fetchAllCatalogItemsFinished = (fetchAllCatalogItemsTask == null);
            // The full-list flag starts true when no full-list fetch exists, so only the default
            // fetch must finish before UpdateFeatures runs; the default flag starts false, so
            // without a default fetch UpdateFeatures is never called.
            bool fetchDefaultCatalogItemsFinished = false;
            bool finishedFeaturesUpdated = false;
            // Worked example: with default, full and timeout tasks, the first wait returns the
            // default fetch and two tasks remain; the next returns the full fetch, both flags are
            // true and UpdateFeatures runs once; then only the timeout is left, so the token is
            // cancelled and the loop ends.
            while (true)
            {
                // Only the timeout is left, so stop it and quit waiting
                if (tasks.Count == 1)
                {
                    // All real fetches have been handled, so cancelling here only stops the
                    // pending delay.
                    cancellationTokenSource.Cancel();
                    break;
                }

                // Wait for any task to complete
                Task task = TaskEx.WhenAny(tasks).Result;

                // Remove the task from the encompassing list of tasks
                tasks.Remove(task);

                // Logic for the tasks that complete
                if (task == fetchAllCatalogItemsTask)
                {
                    // Catalog results are not applied as each arrives; both lists are needed
                    // together to compute the additional items.
                    fetchAllCatalogItemsFinished = true;
                }
                else if (task == fetchDefaultCatalogItemsTask)
                {
                    fetchDefaultCatalogItemsFinished = true;
                }
                else if (task == fetchRpmPolygonItemsTask)
                {
                    // RPM and inclusion-area results are applied as soon as their task finishes,
                    // independent of the catalog fetches.
                    UpdateRpm(fetchRpmPolygonItemsTask);
                }
                else if (task == fetchInclusionAreaItemsTask)
                {
                    UpdateInclusionAreas(fetchInclusionAreaItemsTask);
                }
                else if (task == timeoutTask)
                {
                    // The WFS feature request timed out
                    cancellationTokenSource.Cancel();
                    // After a timeout the loop ends even if catalog results are still pending, so
                    // the catalog lists and group layers keep their previous contents.
                    ExceptionDialog.DisplayDialog("WFS feature request exceeded timeout");
                    break;
                }

                // The finishedFeaturesUpdated flag makes sure UpdateFeatures runs only once even
                // though this check repeats on every later iteration.
                if (fetchAllCatalogItemsFinished && fetchDefaultCatalogItemsFinished)
                {
                    if (!finishedFeaturesUpdated)
                    {
                        UpdateFeatures(fetchAllCatalogItemsTask, fetchDefaultCatalogItemsTask);
                        finishedFeaturesUpdated = true;
                    }
                }
            }

            // Open attribute tables are refreshed and the geography phase is redrawn once, after
            // all results have been applied.
            UpdateTableWindows();

            IActiveView activeView = ArcMap.Document.FocusMap as IActiveView;
            activeView.PartialRefresh(esriViewDrawPhase.esriViewGeography, null, null);

            // Synchronization check to see if a map update should be necessary.  Essentially, there is a race condition between the visiblebounds
            // updated event and the contents changed event.  Only one per map transition can call Refresh due to the current mechanisms.  
            // Perhaps the ideal is to refactor this code and also performs the layer work within the context of the event handlers for these events.
            this.updateMapFlag = true;
        }

        /// <summary>
        /// Both tasks have already completed when this is called, so reading Result does not wait;
        /// a fault shows an error dialog and leaves that list null.
        /// </summary>
        private void UpdateFeatures(Task<IEnumerable<CatalogFeature>> fetchAllCatalogItems, Task<IEnumerable<CatalogFeature>> fetchDefaultCatalogItems)
        {
            IEnumerable<CatalogFeature> catalogFeatures = null;
            IEnumerable<CatalogFeature> catalogItemsDefaultList = null;
            try
            {
                // A missing full-list task means additional imagery is off, so an empty list is
                // used and the additional list comes out empty.
                if (fetchAllCatalogItems != null)
                {
                    catalogFeatures = fetchAllCatalogItems.Result;
                }
                else
                {
                    catalogFeatures = new List<CatalogFeature>();
                }
            }
            catch (Exception e)
            {
                ExceptionDialog.DisplayDialog("Error requesting WFS features", e);
            }
            try
            {
                catalogItemsDefaultList = fetchDefaultCatalogItems.Result;
            }
            catch (Exception e)
            {
                ExceptionDialog.DisplayDialog("Error requesting WFS features", e);
            }

            // If either fetch failed, the lists, the in-memory geodatabase and the group layers
            // keep their previous state.
            if (catalogFeatures == null || catalogItemsDefaultList == null)
                return;

            // DEM items are dropped by a case-insensitive match on the source unit, so "dem" is
            // removed as well.
            CatalogItems = catalogFeatures.Where(cf => (0 != String.Compare(cf.SourceUnit, "DEM", true))).ToList();
            CatalogItemsDefault = catalogItemsDefaultList.Where(cf => (0 != String.Compare(cf.SourceUnit, "DEM", true))).ToList();
            // For example, a full list of A, B, C and a default list of B give additional items A
            // and C, with matching decided by the comparer.
            CatalogItemsAdditional = CatalogItems.Except(CatalogItemsDefault, this.catalogItemComparer).ToList();

            // The in-memory geodatabase is cleared and then holds exactly the current default
            // items.
            layerApplicationService.DeleteCatalogItemsFromInMemoryGDB();
            layerApplicationService.AddCatalogItemsToInMemoryGDB(CatalogItemsDefault);

            // Update the imagery layers
            UpdateAdditionalImageryToc();
            // The additional group is updated before the default group; the default selection is
            // then recomputed from the contents view and displayed.
            UpdateDefaultImageryToc();

            UpdateDefaultImageSelection();
            layerApplicationService.DisplaySelectedDefaultImageLayer();
        }

        /// <summary>
        /// Called only after the task has completed; on failure an error dialog is shown and the
        /// previous RPM items stay as they were.
        /// </summary>
        private void UpdateRpm(Task<IEnumerable<RPMFeature>> task)
        {
            try
            {
                RpmPolygonItems = task.Result.ToList();
                layerApplicationService.AddRpmPolygonsToInMemoryGDB(RpmPolygonItems);
            }
            catch (Exception e)
            {
                ExceptionDialog.DisplayDialog("Error requesting WFS RPM polygons", e);
            }
        }

        /// <summary>
        /// Called only after the task has completed; the raw XML feature collection is kept in the
        /// property and passed to the service, and a failure leaves the previous collection in
        /// place.
        /// </summary>
        private void UpdateInclusionAreas(Task<XElement> task)
        {
            try
            {
                InclusionAreaFeatureCollection = task.Result;
                layerApplicationService.UpdateInclusionAreaLayer(InclusionAreaFeatureCollection);
            }
            catch (Exception e)
            {
                ExceptionDialog.DisplayDialog("Error requesting WFS inclusion areas", e);
            }
        }

        /// <summary>
        /// Finds every open attribute table window and refreshes each one, so tables over the
        /// in-memory data show the newly written features.
        /// </summary>
        private void UpdateTableWindows()
        {
            ITableWindow3 so = new TableWindowClass();
            ISet tableWindows;
            so.FindOpenTableWindows(out tableWindows);
            if (tableWindows != null)
            {
                tableWindows.Reset();
                object obj;
                // The set is read with Reset and then Next until Next returns null; items that are
                // not table windows are skipped.
                while ((obj = tableWindows.Next()) != null)
                {
                    ITableWindow tableWindow = obj as ITableWindow;
                    if (tableWindow != null)
                        tableWindow.Refresh();
                }
            }
        }

        /// <summary>
        /// A deleted feature layer whose feature class alias equals the RPM layer name clears the
        /// government account flag, which stops later RPM fetches; outside RPM scale the event is
        /// ignored.
        /// </summary>
        private void OnActiveViewEventsItemDeleted(object Item)
        {
            // Listen only when we know it is possible for this event to indicate that the 
            // RPM layer was removed from the map.  The scenario is this:  user zooms out 
            // below the RPM threshold and then deletes the RPM layer.  This should 
            // cause the government user checkbox to be turned off.
            if (!layerApplicationService.WithinRpmFetchScale)
                return;

            FeatureLayer fl = Item as FeatureLayer;
            if (fl != null && fl.FeatureClass.AliasName == FeatureLayerMemoryWorkspace.RPM_POLYGONS_LAYER_NAME)
            {
                ConnectionSettingsViewModel.IsGovernmentAccount = false;
            }
        }

        private void OnActiveViewEventsContentsChanged()
        {
            // We need to detect the addition of the RPM layer by the user through the default ArcGIS Add Data functionality.
            // ContentsChanged() catches that.  As a result of the contents change, we first check to see if the RPM layer is
            // now present.  If it switched from being hidden to visible, then ContentsChanged will nee to call UpdateTheMap
            // which will then execute the query to populate the RPM polygons.  If the RPM layer were off and the sequence
            // of events was to remove the layer, there is nothing we can try to do.  We can try to take the List<RPMFeature>
            // that was Fetched and populate that, but this really does not save us any service calls and amounts to a lot 
            // of work to just dump those results into the In Memory Workspace.
            bool rpmLayerExists = (layerApplicationService != null && layerApplicationService.RpmLayerVisible());
            // The RPM query runs only when the layer is visible now, was not visible at the last
            // event, and a map update has finished since the last contents change.
            bool execRpmQuery = rpmLayerExists && !rpmLayerVisible && updateMapFlag;

            // Store the state
            rpmLayerVisible = rpmLayerExists;

            // The RPM-only refresh goes through the reentrancy guard, so it does nothing if it
            // arrives while a map update is running.
            if (execRpmQuery)
            {
                UpdateTheMap(null, RefreshLayers.Rpm);
            }

            // reset flag
            updateMapFlag = false;
        }

        /// <summary>
        /// Clears the three catalog lists in place and deletes both imagery group layers from the
        /// focus map if they exist.
        /// </summary>
        private void EmptyCatalogItems()
        {
            CatalogItems.Clear();
            CatalogItemsDefault.Clear();
            CatalogItemsAdditional.Clear();

            IMap map = ArcMap.Document.FocusMap;

            IGroupLayer groupLayer = ArcGisUtility.Utility.FindLayerByNameAndType<IGroupLayer>(map, AdditionalImagesGroupLayerName);
            if (groupLayer != null)
            {
                map.DeleteLayer(groupLayer);
            }

            groupLayer = ArcGisUtility.Utility.FindLayerByNameAndType<IGroupLayer>(map, DefaultImagesGroupLayerName);
            if (groupLayer != null)
            {
                map.DeleteLayer(groupLayer);
            }
        }

        private void EmptyRPMItems()
        {
            RpmPolygonItems.Clear();
        }

        /// <summary>
        /// Takes the selected item of the first contents view and treats it as a layer; a selection
        /// that is not a layer leads to the selected default image being cleared.
        /// </summary>
        public void UpdateDefaultImageSelection()
        {
            IContentsView contentsView = ArcMap.Document.ContentsView[0];
            ILayer layer = contentsView.SelectedItem as ILayer;

            UpdateDefaultImageSelection(layer);
        }

        /// <summary>
        /// Only a layer carrying the extension with the default imagery flag becomes the selected
        /// default image; a null layer, a layer without the extension, or an additional imagery
        /// layer clears the selection.
        /// </summary>
        public void UpdateDefaultImageSelection(ILayer layer)
        {
            // Reset the selected default image
            DGWMTSLayerExtension layerExtension = ArcGisUtility.Utility.GetLayerExtension<DGWMTSLayerExtension>(layer);
            if (layerExtension != null && layerExtension.DefaultImagery)
            {
                layerApplicationService.SetSelectedDefaultImageLayerId(layerExtension.CatalogFeature.FeatureId);
            }
            else
            {
                layerApplicationService.ClearSelectedDefaultImageLayerId();
            }

            // Redraw the map
            IActiveView activeView = ArcMap.Document.FocusMap as IActiveView;
            // The geography phase is redrawn so the change in selection shows at once.
            activeView.PartialRefresh(esriViewDrawPhase.esriViewGeography, null, null);
        }

        /// <summary>
        /// Tells the filter window's view model whether additional imagery is shown, which depends
        /// only on fetch scale; nothing happens when that view model does not exist.
        /// </summary>
        private void UpdateFilterImageryStatus()
        {
            FilterImageryViewModel vm = FilterImageryService.GetFilterImageryViewModel();
            if (vm != null)
            {
                vm.AdditionalImageryDisplayed = layerApplicationService.WithinFetchScale;
            }
        }

        /// <summary>
        /// Brings the default imagery group in line with CatalogItemsDefault and returns true when
        /// any layer was added or deleted; outside fetch scale it returns false without touching
        /// the map.
        /// </summary>
        private bool UpdateDefaultImageryToc()
        {
            if (!layerApplicationService.WithinFetchScale)
                return false;

            // Note:  This method must proceed in the order described.
            IMxDocument mxDocument = ArcMap.Document;
            IMap map = mxDocument.FocusMap;
            // 1) Find or create a new group layer
            IGroupLayer groupLayer = null;
            // Only top-level layers are searched for the group; when none matches the name, a new
            // group is created with its fixed weight and inserted at index 0.
            for (int i = 0; i < map.LayerCount; i++)
            {
                ILayer layer = map.Layer[i];
                IGroupLayer gl = layer as IGroupLayer;
                if (gl != null && gl.Name == DefaultImagesGroupLayerName)
                {
                    groupLayer = gl;
                    break;
                }
            }
            if (groupLayer == null)
            {
                groupLayer = new GroupLayerClass();
                groupLayer.Name = DefaultImagesGroupLayerName;
                ILayerPosition layerPosition = groupLayer as ILayerPosition;
                layerPosition.LayerWeight = (double)LayerApplicationService.LayerWeights.DefaultImageGroup;
                IMapLayers mapLayers = map as IMapLayers;
                mapLayers.InsertLayer(groupLayer, true, 0);
            }

            //  Also, collect the layers already in the group layer in a dictionary.  Note that they are guaranteed to be unique.  
            Dictionary<string, ILayer> currentLayersById = new Dictionary<string, ILayer>();
            // Every table of contents layer carrying the default imagery flag is recorded by
            // feature id, so a later layer with the same id replaces an earlier one in the
            // dictionary.
            foreach (ILayer layer in ArcGisUtility.Utility.EnumerateTOCLayers(map))
            {
                DGWMTSLayerExtension layerextension = ArcGisUtility.Utility.GetLayerExtension<DGWMTSLayerExtension>(layer);
                if (layerextension != null && layerextension.DefaultImagery)
                {
                    currentLayersById[layerextension.CatalogFeature.FeatureId] = layer;
                }
            }

            // 2) Delete the set subtraction
            HashSet<string> currentDefaultImageIds = new HashSet<string>(catalogItemsDefault.Select(cat => cat.id));
            // It's nice not to have deleted layers at the end of the list of Default Imagery
            bool deletedLayers = false;
            // Layers whose id is not in the current default list are removed, for example when an
            // image has left the extent.
            foreach (KeyValuePair<string, ILayer> kvp in currentLayersById)
            {
                string featureId = kvp.Key;
                ILayer layer = kvp.Value;

                if (!currentDefaultImageIds.Contains(featureId))
                {
                    map.DeleteLayer(layer);
                    deletedLayers = true;
                }
            }

            // 3) Add the complement of the set subtraction
            bool newCatalogItemsAdded = false;
            foreach (CatalogFeature catalogFeature in CatalogItemsDefault)
            {
                // Items that already have a layer are skipped, so only new items get a WMTS layer
                // and existing ones keep their visibility.
                if (currentLayersById.ContainsKey(catalogFeature.id))
                    continue;

                // WMTS maybe bad (per the spec), but it is the best standard out there to consume.
                string url = LayerApplicationService.GetCapabilitiesUrl;
                // The capabilities URL is asked for PNG tiles, and the layer is named in the
                // connection properties.
                url = OgcUtility.UriSetQueryParameter(url, "layerFormat", "image%2Fpng");

                IPropertySet propertySet = new PropertySetClass();
                propertySet.SetProperty("URL", url);
                propertySet.SetProperty("VERSION", "1.0.0");
                propertySet.SetProperty("LAYERNAME", "WeltaTo:ImageryTileService");
                propertySet.SetProperty("HIDEUSERPROPERTY", false);

                // Set the user and password, if configured
                if (ConnectionSettingsViewModel.EnableCredentialsChecked &&
                    ConnectionSettingsViewModel.Username != null &&
                    ConnectionSettingsViewModel.Password != null)
                {
                    // Credentials are added only when they are enabled and both the user name and
                    // the password are set.
                    propertySet.SetProperty("USER", ConnectionSettingsViewModel.Username);
                    propertySet.SetProperty("PASSWORD", ConnectionSettingsViewModel.Password);
                }

                WMTSConnectionName connectionName = new WMTSConnectionNameClass();
                connectionName.ConnectionProperties = propertySet;

                IWMTSLayer wmtsLayer = new WMTSLayerClass();
                // A failed connection throws, which leaves the map update unfinished; callers such
                // as UpdateFeatures() show the message.
                if (!wmtsLayer.Connect(connectionName as IName))
                {
                    throw new Exception("Could not create WMTS item.  URL=" + LayerApplicationService.GetCapabilitiesUrl);
                }

                // Tiles use the EPSG:3857 tile matrix set whatever the map's own projection is.
                wmtsLayer.TileMatrixSet = "EPSG:3857";

                IPropertySet propertySetLayer = new PropertySetClass();
                // The dimensions restrict the tile service to the single feature with this item's
                // id, so each layer draws only one image.
                propertySetLayer.SetProperty("cql_filter", string.Format("feature_id='{0}'", catalogFeature.id));
                propertySetLayer.SetProperty("FeatureProfile", "Default_Profile");

                wmtsLayer.Dimensions = propertySetLayer;

                // Configure the layer
                ILayer slayer = wmtsLayer as ILayer;
                // New layers start hidden and are named from the acquisition date, the source and
                // the source unit.
                slayer.Visible = false;
                // The extension attached below flags the layer as default imagery and carries its
                // catalog feature, which is how later runs and the selection logic recognize it.
                slayer.Name = string.Format("{0} - {1} - {2}",
                    catalogFeature.AcquisitionDate.ToString(AddInEnvironment.ISO_8601_DateUTC_Format), catalogFeature.Source, catalogFeature.SourceUnit);

                // Add annotation.
                ILayerExtensions layerExtensions = wmtsLayer as ILayerExtensions;
                DGWMTSLayerExtension dgwmtsLayerExtension = new DGWMTSLayerExtension();
                dgwmtsLayerExtension.DefaultImagery = true;
                dgwmtsLayerExtension.CatalogFeature = catalogFeature;
                layerExtensions.AddExtension(dgwmtsLayerExtension);

                // NOTE:  Experimented with IMoveLayerToTopEvents_Event in the ITocControlEvents_Event
                //        As of 5/6/14 the layer position event keeps the group layer contigious.  Any any layer group position does change, we are minding the day we acquire the image
                ILayerPosition layerPos = slayer as ILayerPosition;
                DateTime baseDate = new DateTime(1995, 1, 1);
                double layerWeight = (catalogFeature.AcquisitionDate - baseDate).TotalDays;
                // The weight is the negated number of days since the base date, so newer images
                // get lower weights; for example 100 days gives -100 and 400 days gives -400.
                layerPos.LayerWeight = -layerWeight;

                // Add the new layer
                IMapLayers mapLayers = map as IMapLayers;
                // Inserted at index 0 of the group with auto-arrange on.
                mapLayers.InsertLayerInGroup(groupLayer, slayer, true, 0);

                newCatalogItemsAdded = true;
            }
            // Returns true when at least one layer was added or deleted.
            return newCatalogItemsAdded || deletedLayers;
        }

        /// <summary>
        /// Brings the additional imagery group in line with CatalogItemsAdditional and the user's
        /// filter, and reports the counts to the filter view model; it returns false outside fetch
        /// scale or when no filter window exists.
        /// </summary>
        public bool UpdateAdditionalImageryToc()
        {
            if (!layerApplicationService.WithinFetchScale)
                return false;

            // Note:  This method must proceed in the order described.

            ImageFilterWindow imageFilterWindow = ImageFilterWindow.GetImageFilterWindow();
            // Without a filter window no layer is added, removed or counted.
            if (imageFilterWindow == null)
            {
                return false;
            }

            FilterImagery filter = imageFilterWindow.ViewModel.Model;
            string filterText = ArcGisUtility.Utility.DumpObjectPropertiesToString(filter);
            string sensorText = " Sensors:" + String.Join("/", filter.Sensors.Select(sf => sf.Name + "=" + sf.FilterOnSensor));
            logger.Info("Updating additional imagery.  Filter:  " + filterText + sensorText);

            // 1) Find or create a new group layer
            IMxDocument mxDocument = ArcMap.Document;
            IMap map = mxDocument.FocusMap;
            IMapLayers mapLayers = map as IMapLayers;
            IGroupLayer groupLayer = null;
            int layerCount = 0;
            // The group is looked up by name and type; it is created only when missing and
            // additional imagery is enabled.
            groupLayer = ArcGisUtility.Utility.FindLayerByNameAndType<IGroupLayer>(map, AdditionalImagesGroupLayerName, ref groupLayer, ref layerCount);

            if (groupLayer == null && filter.ShowAdditionalImagery)
            {
                groupLayer = new GroupLayerClass();
                groupLayer.Name = AdditionalImagesGroupLayerName;
                ILayerPosition layerPosition = groupLayer as ILayerPosition;
                layerPosition.LayerWeight = (double)LayerApplicationService.LayerWeights.AdditionalImageGroup;
                mapLayers.InsertLayer(groupLayer, true, 0);
            }

            // When additional imagery is turned off, the whole group is deleted and true is
            // returned even if no group existed.
            if (!filter.ShowAdditionalImagery)
            {
                if (groupLayer != null)
                {
                    map.DeleteLayer(groupLayer);
                }
                return true;
            }

            // 2) Also, collect the layers already in the group layer in a dictionary.  Note that they are guaranteed to be unique.
            Dictionary<string, ILayer> currentLayersById = new Dictionary<string, ILayer>();
            // Existing additional imagery layers are removed when the filter rejects them or when
            // their id is no longer among the additional items; the rest are indexed by feature
            // id.
            HashSet<string> currentFeatureIds = new HashSet<string>(catalogItemsAdditional.Select(cat => cat.id));
            bool deletedLayers = false;

            // The layers are copied to a list first because layers are deleted from the map while
            // iterating.
            List<ILayer> layers = ArcGisUtility.Utility.EnumerateTOCLayers(map).ToList();
            foreach (ILayer layer in layers)
            {
                DGWMTSLayerExtension layerextension = ArcGisUtility.Utility.GetLayerExtension<DGWMTSLayerExtension>(layer);
                if (layerextension != null && layerextension.AdditionalImagery)
                {
                    bool deleteLayer = false;
                    if (filter != null)
                    {
                        deleteLayer = !FilterLayer(layerextension.CatalogFeature, filter);
                    }
                    if (!deleteLayer)
                    {
                        deleteLayer = !currentFeatureIds.Contains(layerextension.CatalogFeature.FeatureId);
                    }
                    if (deleteLayer)
                    {
                        map.DeleteLayer(layer);
                        deletedLayers = true;
                    }
                    else
                    {
                        currentLayersById[layerextension.CatalogFeature.FeatureId] = layer;
                    }
                }
            }

            // 3) Add the complement of the set subtraction
            bool newCatalogItemsAdded = false;
            List<ILayer> addedLayers = new List<ILayer>();
            foreach (CatalogFeature catalogFeature in CatalogItemsAdditional)
            {
                // New layers are created only for items without an existing layer that also pass
                // the filter; they are collected in a list instead of being inserted one by one.
                if (currentLayersById.ContainsKey(catalogFeature.id) || !FilterLayer(catalogFeature, filter))
                {
                    continue;
                }

                // WMTS maybe bad (per the spec), but it is the best standard out there to consume.
                string url = LayerApplicationService.GetCapabilitiesUrl;
                url = OgcUtility.UriSetQueryParameter(url, "layerFormat", "image%2Fpng");

                IPropertySet propertySet = new PropertySetClass();
                propertySet.SetProperty("URL", url);
                propertySet.SetProperty("VERSION", "1.0.0");
                propertySet.SetProperty("LAYERNAME", "WeltaTo:ImageryTileService");
                propertySet.SetProperty("HIDEUSERPROPERTY", false);

                // Set the user and password, if configured
                if (ConnectionSettingsViewModel.EnableCredentialsChecked &&
                    ConnectionSettingsViewModel.Username != null &&
                    ConnectionSettingsViewModel.Password != null)
                {
                    propertySet.SetProperty("USER", ConnectionSettingsViewModel.Username);
                    propertySet.SetProperty("PASSWORD", ConnectionSettingsViewModel.Password);
                }

                WMTSConnectionName connectionName = new WMTSConnectionNameClass();
                connectionName.ConnectionProperties = propertySet;

                IWMTSLayer wmtsLayer = new WMTSLayerClass();
                if (!wmtsLayer.Connect(connectionName as IName))
                {
                    throw new Exception("Could not create WMTS item.  URL=" + LayerApplicationService.GetCapabilitiesUrl);
                }

                wmtsLayer.TileMatrixSet = "EPSG:3857";

                IPropertySet propertySetLayer = new PropertySetClass();
                propertySetLayer.SetProperty("cql_filter", string.Format("feature_id='{0}'", catalogFeature.id));
                propertySetLayer.SetProperty("FeatureProfile", "Default_Profile");

                wmtsLayer.Dimensions = propertySetLayer;

                // Configure the layer
                ILayer slayer = wmtsLayer as ILayer;
                slayer.Visible = false;
                slayer.Name = string.Format("{0} - {1} - {2}",
                    catalogFeature.AcquisitionDate.ToString(AddInEnvironment.ISO_8601_DateUTC_Format), catalogFeature.Source, catalogFeature.SourceUnit);

                // Add annotation.
                ILayerExtensions layerExtensions = wmtsLayer as ILayerExtensions;
                DGWMTSLayerExtension dgwmtsLayerExtension = new DGWMTSLayerExtension();
                // This layer is flagged as additional imagery, so the default imagery code never
                // touches it.
                dgwmtsLayerExtension.AdditionalImagery = true;
                dgwmtsLayerExtension.CatalogFeature = catalogFeature;
                layerExtensions.AddExtension(dgwmtsLayerExtension);

                // NOTE:  Experimented with IMoveLayerToTopEvents_Event in the ITocControlEvents_Event
                //        As of 5/6/14 the layer position event keeps the group layer contigious.  Any any layer group position does change, we are minding the day we acquire the image
                ILayerPosition layerPos = slayer as ILayerPosition;
                // Same weighting as the default group: the negated number of days since the base
                // date, so newer images have lower weights.
                DateTime baseDate = new DateTime(1995, 1, 1);
                double layerWeight = (catalogFeature.AcquisitionDate - baseDate).TotalDays;
                layerPos.LayerWeight = -layerWeight;

                // Add the new layer
                addedLayers.Add(slayer);

                newCatalogItemsAdded = true;
            }

            // Now, sort we our new layers and add them to our existing image layers correctly to keep the group layer ordered correctly
            addedLayers = addedLayers.OrderBy(layer => ((ILayerPosition)layer).LayerWeight).ToList();
            {
                // Merges the sorted new layers into the group from the highest index down,
                // assuming the group is already sorted by ascending weight; auto-arrange is off so
                // the computed index is used as given.
                ICompositeLayer compGroupLayer = (ICompositeLayer)groupLayer;
                List<ILayer> groupLayers = new List<ILayer>();
                for (int i = 0; i < compGroupLayer.Count; i++)
                {
                    groupLayers.Add(compGroupLayer.Layer[i]);
                }

                // Worked example: group weights -300, -200, -100 and new weights -250, -50; -50
                // goes in after -100 at index 3, then -250 goes in after -300 at index 1, giving
                // -300, -250, -200, -100, -50.
                int groupLayerIndex = groupLayers.Count - 1;
                int addedLayersIndex = addedLayers.Count - 1;
                while (groupLayerIndex >= 0 && addedLayersIndex >= 0)
                {
                    ILayerPosition gl = (ILayerPosition)groupLayers[groupLayerIndex];
                    ILayerPosition al = (ILayerPosition)addedLayers[addedLayersIndex];
                    // Inserting above the current group index leaves lower indices unchanged, so
                    // walking downward stays valid after each insertion.
                    if (al.LayerWeight > gl.LayerWeight)
                    {
                        mapLayers.InsertLayerInGroup(groupLayer, addedLayers[addedLayersIndex], false, groupLayerIndex + 1);
                        --addedLayersIndex;
                    }
                    else
                    {
                        --groupLayerIndex;
                    }
                }

                // New layers lighter than every group layer are inserted at index 0 from the
                // highest index down, so they end up in ascending weight order at the front, for
                // example -500 before -400.
                if (addedLayersIndex >= 0)
                {
                    for (int i = addedLayersIndex; i >= 0; i--)
                    {
                        mapLayers.InsertLayerInGroup(groupLayer, addedLayers[i], false, 0);
                    }
                }
            }

            // Take count of items displayed
            int additionalImageryDisplayCount = 0;
            // Counts every additional imagery layer in the table of contents after the update;
            // this is the displayed count, while the additional item count is the count before
            // filtering.
            foreach (ILayer layer in ArcGisUtility.Utility.EnumerateTOCLayers(map))
            {
                DGWMTSLayerExtension layerextension = ArcGisUtility.Utility.GetLayerExtension<DGWMTSLayerExtension>(layer);
                if (layerextension != null && layerextension.AdditionalImagery)
                {
                    ++additionalImageryDisplayCount;
                }
            }

            FilterImageryViewModel vm = FilterImageryService.GetFilterImageryViewModel();
            if (vm != null)
            {
                vm.AdditionalImageryCount = catalogItemsAdditional.Count;
                vm.FilteredImageCount = additionalImageryDisplayCount;
            }

            // Returns true when layers were added or deleted.
            return newCatalogItemsAdded || deletedLayers;
        }

        // CAREFUL:  Changes to this logic must be copied into the WMTS Tile Service logic!
        public bool FilterLayer(CatalogFeature feature, FilterImagery filter)
        {
            // Returns false as soon as one enabled criterion rejects the feature; a feature that
            // passes every enabled criterion, or a filter with all criteria off, returns true.
            if (filter.FilterOnToDate && feature.AcquisitionDate > filter.ToDate)
                return false;

            if (filter.FilterOnFromDate && feature.AcquisitionDate < filter.FromDate)
                return false;

            // Cloud cover arrives as a fraction, so 0.15 becomes 15 and is rejected by a limit of
            // 10 percent.
            if (filter.FilterOnCloudCover && ((100.0 * feature.CloudCover) > filter.CloudCoverPercent)) // Catalog is serving up percentages in decimals
                return false;

            if (filter.FilterOnSunElevation && feature.SunElevation < filter.SunElevationDegrees)
                return false;

            if (filter.FilterOnOffNadirAngle && feature.OffNadirAngle > filter.OffNadirAngleDegrees)
                return false;

            if (filter.FilterOnMosaicProduct && (0 != String.Compare(feature.SourceUnit, "Mosaic Product", true)))
                return false;

            // A CE90 value that is null or cannot be parsed never rejects a feature.
            if (filter.FilterOnCE90 && feature.CE90Accuracy != null)
            {
                // Parse out the string number, which is in the form "23 meters" (no quotes)
                // If not parsable, just continue
                string[] splitC90 = feature.CE90Accuracy.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // "23 meters" splits into 23 and meters and is rejected by a 20 meter limit; "n/a"
                // has one part and "23 m" has the wrong unit, so both are kept.
                if (splitC90.Length == 2 && 0 == String.Compare(splitC90[1], "meters", true))
                {
                    float ce90NumberMeters = 0;
                    if (Single.TryParse(splitC90[0], out ce90NumberMeters) && ce90NumberMeters > filter.CE90Meters)
                    {
                        return false;
                    }
                }
            }

            // The sensor check comes last and decides the result alone: the feature passes only if
            // its source starts, ignoring case, with the name of a sensor whose checkbox is on.
            if (filter.FilterOnSensor)
            {
                bool atLeastOneSensorChecked = false;
                foreach (SensorFilter sensor in filter.Sensors)
                {
                    if (feature.Source.StartsWith(sensor.Name, true, null) && sensor.FilterOnSensor)
                    {
                        atLeastOneSensorChecked = true;
                        break;
                    }
                }
                return atLeastOneSensorChecked;
            }

            // Reached only when sensor filtering is off and no earlier criterion rejected the
            // feature.
            return true;
        }
    }
}
