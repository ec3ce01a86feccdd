/*
 * Finds and deletes ArcMap's local map tile cache folder. InitCachePath asks a MapCooker connected
 * to the focus map for its path. When that fails or the directory does not exist, it falls back to
 * the default folder under local application data. DeleteMapCacheFolder removes whichever path was
 * chosen, so it does nothing until InitCachePath has run.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using log4net;

namespace WeltaTo.ImageConnect
{
    public class ArcMapTileCache
    {
        private static readonly ILog logger = AddInLogging.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        public const string WmtsServiceName = "WeltaTo Web Map Tile Service";

        public static string MapCacheFolder { get; private set; }

        public static void InitCachePath()
        {
            // Reset first so that a failure below never leaves the path from an earlier call in
            // place.
            MapCacheFolder = null;

            try
            {
                var mapCooker = new ESRI.ArcGIS.Carto.MapCookerClass();
                mapCooker.Connect(null, null, ArcMap.Document.FocusMap);
                logger.Info("Cache path from MapCooker = " + mapCooker.Path);

                // A reported path is accepted only if the directory exists, so a path that is
                // missing on disk falls through to the default.
                if (Directory.Exists(mapCooker.Path))
                {
                    MapCacheFolder = mapCooker.Path;
                }
            }
            catch (Exception e)
            {
                logger.Info("Exception getting cache path from MapCooker.  " + e.GetType().Name + ":  " + e.Message);
            }

            if (MapCacheFolder == null)
            {
                string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                MapCacheFolder = Path.Combine(folder, @"ESRI\Local Caches\MapCacheV1");
                logger.Info("Could not get path from MapCooker, falling back on path " + MapCacheFolder);
            }
        }

        public static void DeleteMapCacheFolder()
        {
            logger.Info("Deleting map cache folder " + MapCacheFolder);
            if (string.IsNullOrEmpty(MapCacheFolder))
            {
                return;
            }

            try
            {
                // Recursive delete, where any error is logged and not rethrown.
                Directory.Delete(MapCacheFolder, true);
            }
            catch (Exception e)
            {
                logger.Info(e.GetType() + ":  " + e.Message);
            }
        }
    }
}
