/*
 * Shows the elevation under the mouse pointer in ArcMap's status bar, using DEM tiles loaded
 * through a DemCache. UpdateDemLayer projects the visible extent to WGS 84, turns the map scale
 * into a tile level and asks the cache for that area, creating the cache on first use. Mouse-move
 * events from MapListen go into a bounded queue. A dedicated STA thread keeps only the newest
 * pending event and runs MapMouseMoved through ArcGisInvokeHelper on the thread that created the
 * helper. Enabled and ViewportAllowsDemDisplay together decide whether the copy-elevation item
 * appears on the data view context menu.
 */
using WeltaTo.ImageConnect.WmsDem;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Net;
using WeltaTo.ImageConnect.ViewModel;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.ArcMapUI;
using System.Windows.Forms;
using System.Threading;
using ESRI.ArcGIS.Display;
using log4net;
using ESRI.ArcGIS.Framework;

namespace WeltaTo.ImageConnect.Services
{
    class DemLayerService
    {
        public const int DemCacheCapacity = 100;

        /// <summary>
        /// Scale-denominator limit: elevation is shown only for mapScale values of 100000 or less,
        /// that is at 1:100000 or larger scales.
        /// </summary>
        public const double MinimumDemDisplayScale = 100000.0;

        private static readonly ILog logger = AddInLogging.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        private static DemCache demCache;

        private static MapListen mapListener;

        static Thread thread;

        static ArcGisInvokeHelper helper;

        static bool Enabled = false;

        static bool ViewportAllowsDemDisplay = false;

        public static double? LastLongitude { get; private set; }
        public static double? LastLatitude { get; private set; }
        /// <summary>
        /// Set by MapMouseMoved on each lookup. Longitude and latitude stay set when the value is
        /// NoData, while all three are null when no value is available.
        /// </summary>
        public static int? LastElevationFeet { get; private set; }

        const int queueMaxSize = 10000;

        /// <summary>
        /// Bounded to queueMaxSize items. The consumer drains it each pass, so older pending mouse
        /// moves are dropped rather than handled one by one.
        /// </summary>
        static BlockingCollection<MapListenEventArgs> mapListenQueue = new BlockingCollection<MapListenEventArgs>(queueMaxSize);

        static DemLayerService()
        {
            // The helper control is created on whichever thread first touches this class, and
            // every MapMouseMoved call is later marshalled to that thread.
            helper = new ArcGisInvokeHelper();

            thread = new Thread(MapListenThread);
            thread.SetApartmentState(ApartmentState.STA);
            thread.Name = "ProcessMouseMoveEvents";
            thread.Start();
        }

        static void MapListenThread()
        {
            while (true)
            {
                try
                {
                    MapListenEventArgs args = null;
                    MapListenEventArgs next;

                    // flush to last event in queue
                    while (mapListenQueue.TryTake(out next)) { args = next; }

                    // if there were none, wait for one
                    if (args == null)
                    {
                        // Blocks until MapListen posts an event, so the thread waits instead of
                        // spinning.
                        args = mapListenQueue.Take();
                    }

                    // Invoke waits until the handler has run, so only one status update is in
                    // progress at a time, and events that arrive meanwhile are collapsed by the
                    // next drain.
                    helper.InvokeMethod(() => MapMouseMoved(null, args));
                }
                catch (Exception ex)
                {
                    // Errors are logged and the loop continues, so the thread keeps running after
                    // a failure.
                    logger.Error("Error while handling a mouse move", ex);
                }
            }
        }

        public static void Stop()
        {
            try
            {
                if (demCache != null)
                {
                    demCache.Stop();
                }
            }
            finally
            {
                // Runs in finally so the cache is cleared even if its Stop throws, and the next
                // UpdateDemLayer then builds a fresh one from the current connection settings.
                logger.Info("Deleting DEM cache");
                demCache = null;
            }
        }

        /// <summary>
        /// Update the DEM layer to show the DEM for the current extent of the map.  
        /// It won't necessary show immediately because all results loaded asynchonously.
        /// </summary>
        public static void UpdateDemLayer()
        {
            IEnvelope currentExtent;
            int deviceWidth;
            int deviceHeight;
            AddInEnvironment.GetCurrentDisplayBounds(out currentExtent, out deviceWidth, out deviceHeight);

            // The extent is projected to WGS 84 decimal degrees, as the overload expects.
            var wgs84Envelope = currentExtent.Project((int)SRIDs.WGS84_CODE) as IEnvelope;

            UpdateDemLayer(wgs84Envelope, ArcMap.Document.FocusMap.MapScale);
        }

        /// <summary>
        /// Update the DEM layer to the specified geoEnvelope (must be decimal degrees, WGS 84) and map scale.
        /// It won't necessary show immediately because all results loaded asynchonously.
        /// Exposed mostly for performance testing purposes.
        /// </summary>
        /// <param name="geoEnvelope"></param>
        /// <param name="mapScale"></param>
        public static void UpdateDemLayer(IEnvelope geoEnvelope, double mapScale)
        {
            if (demCache == null)
            {
                CreateDemCache();
            }

            ViewportAllowsDemDisplay = (mapScale <= MinimumDemDisplayScale);

            if (ViewportAllowsDemDisplay)
            {
                var meanLatitude = (geoEnvelope.YMin + geoEnvelope.YMax) / 2.0;
                // Example at latitude 0 and scale 100000: log2(2π·6378137·96 / (6.5024·100000)) ≈
                // log2(5916.6) ≈ 12.53, which Ceiling turns into level 13.
                var mapLevel = (int)Math.Ceiling(MapLevelFromScale(mapScale, meanLatitude));

                demCache.UpdateCache(geoEnvelope.XMin, geoEnvelope.XMax, geoEnvelope.YMin, geoEnvelope.YMax, mapLevel);
            }

            // Re-evaluated after every extent update, because zooming can cross the scale limit in
            // either direction.
            EnableDataViewContextMenu(Enabled && ViewportAllowsDemDisplay);
        }

        public static void EnableElevationDisplay(bool enable)
        {
            Enabled = enable;

            if (enable)
            {
                if (mapListener == null)
                {
                    // The listener is created once and reused, and later toggles only start or
                    // stop its mouse listening.
                    mapListener = new MapListen(ArcMap.Application.Document as IMxDocument, mapListenQueue);
                }

                mapListener.StartMouseListening();
            }
            else
            {
                if (mapListener != null)
                {
                    mapListener.EndMouseListening();
                }

                // Clears status bar pane 0 so that a stale elevation does not remain after the
                // display is turned off.
                ArcMap.Application.StatusBar.set_Message(0, "");
            }

            EnableDataViewContextMenu(Enabled && ViewportAllowsDemDisplay);
        }

        public static void MapMouseMoved(object sender, MapListenEventArgs args)
        {
            string text;

            // The checks run in order: pending tile requests take priority over the scale check,
            // and a lookup happens only when neither applies.
            if (demCache.RequestsInProgress())
            {
                text = "Elevation:  Loading...";
            }

            else if (!ViewportAllowsDemDisplay)
            {
                text = "Elevation:  Scale too small";
            }

            else
            {
                var mxDocument = ArcMap.Application.Document as IMxDocument;
                IScreenDisplay screenDisplay = mxDocument.ActiveView.ScreenDisplay;
                IPoint point = screenDisplay.DisplayTransformation.ToMapPoint(args.MouseX, args.MouseY);

                // Get Web Mercator coordinate (what DemCache.GetValue takes)
                if (screenDisplay.DisplayTransformation.SpatialReference.FactoryCode != AddInEnvironment.DEFAULT_MAP_SRID)
                {
                    // Projection is done only when the display's spatial reference differs from
                    // DEFAULT_MAP_SRID.
                    point = (point as IGeometry).Project(AddInEnvironment.DEFAULT_MAP_SRID) as IPoint;
                }

                short demValue = 0;

                if (!demCache.GetValue(point.X, point.Y, ref demValue))
                {
                    LastLongitude = null;
                    LastLatitude = null;
                    LastElevationFeet = null;
                    text = "Elevation: Unavailable";
                }
                else
                {
                    var wgs84Point = (point as IGeometry).Project((int)SRIDs.WGS84_CODE) as IPoint;

                    LastLongitude = wgs84Point.X;
                    LastLatitude = wgs84Point.Y;

                    if (demValue == DemTile.DgDemNodata)
                    {
                        LastElevationFeet = null;
                        text = string.Format("Elevation:  NoData");
                    }
                    else
                    {
                        // Converts metres to feet: a value of 100 gives 328.084, which rounds to
                        // 328 ft, while the metre value is printed unchanged.
                        LastElevationFeet = (int)Math.Round(demValue * 3.28084);
                        text = string.Format("Elevation: {0:F0} ft / {1:F0} m", LastElevationFeet, demValue);
                    }
                }
            }

            ArcMap.Application.StatusBar.set_Message(0, text);
        }

        public static void DeleteDemFileCache()
        {
            DemCache.DeleteDiskCache();
        }

        public static void LogStatus()
        {
            // Expects the cache to exist, so it should be called after UpdateDemLayer has created
            // one.
            logger.Info("LRU cache size = " + demCache.Cache.Count());
            logger.Info("Quadtree nodes = " + demCache.Cache.QuadTree.CountNodes());
            logger.Info("Quadtree values = " + demCache.Cache.QuadTree.CountValues());

            // The quadtree check is given Console.Out as its writer, and only its boolean result
            // reaches the log.
            bool valid = demCache.Cache.QuadTree.IsValid(Console.Out);
            logger.Info("IsValid = " + valid);
        }

        private static void EnableDataViewContextMenu(bool enable)
        {
            var mxDocument = ArcMap.Application.Document as IMxDocument;
            var doc = mxDocument as ESRI.ArcGIS.Framework.IDocument;

            UID uid = new UIDClass();
            uid.Value = "{3846A5B5-D3F8-44CB-BFA3-A5C30F4E535F}";
            // Looks up the data view context menu by a fixed UID. If the result is missing or not
            // a command bar, the method returns without changes.
            var item = doc.CommandBars.Find(uid, false, false);

            var dataViewContextMenu = item as ESRI.ArcGIS.Framework.ICommandBar;

            if (dataViewContextMenu == null)
                return;

            uid.Value = ThisAddIn.IDs.WeltaTo_ImageConnect_View_ButtonCopyElevation;
            var copyElevationMenuItem = dataViewContextMenu.Find(uid, false);

            // Adding only when absent and deleting only when present leaves at most one
            // copy-elevation item, however often this runs.
            if (enable)
            {
                if (copyElevationMenuItem == null)
                {
                    dataViewContextMenu.Add(uid, null);
                }
            }
            else
            {
                if (copyElevationMenuItem != null)
                {
                    copyElevationMenuItem.Delete();
                }
            }
        }

        private static double MapLevelFromScale(double mapScale, double latitude)
        {
            double mapLevel = Math.Log((Math.Cos(latitude * Math.PI / 180.0) * 2.0 * Math.PI * 6378137.0 * 96.0) / (6.5024 * mapScale), 2.0);

            return mapLevel;
        }

        private static void CreateDemCache()
        {
            NetworkCredential credentials = null;
            // Credentials are passed only when the settings checkbox is on; otherwise the cache
            // receives null.
            if (ConnectionSettingsViewModel.EnableCredentialsChecked)
            {
                credentials = new NetworkCredential(ConnectionSettingsViewModel.Username, ConnectionSettingsViewModel.Password);
            }

            logger.Info("Creating DEM cache");
            // Settings are read only here, so changes take effect after Stop clears the cache and
            // it is recreated.
            demCache = new DemCache(credentials, ConnectionSettingsViewModel.ConnectId, DemCacheCapacity, ConnectionSettingsViewModel.ServiceEndpointBase);

        }
    }

    /// <summary>
    /// Helper to get access to UI thread
    /// </summary>
    class ArcGisInvokeHelper : Control
    {
        public ArcGisInvokeHelper()
        {
            // Creating the handle up front lets Invoke work from the worker thread even though the
            // control is never shown.
            this.CreateHandle();
            this.CreateControl();
        }

        public void InvokeMethod(Action action)
        {
            // When the control is disposed or has no handle, the action is skipped without notice.
            // Otherwise Invoke blocks the caller until the action finishes.
            if (!this.IsDisposed && this.IsHandleCreated)
                this.Invoke(action);
        }
    }
}
