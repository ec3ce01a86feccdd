/*
 * Keeps 256-pixel elevation tiles at zoom level 13 in a size-bounded in-memory LRU cache backed by
 * a folder of BIL files, and answers point elevation queries from it. UpdateCache puts quadkeys
 * for uncached tiles on a request queue. A dedicated thread takes each quadkey and starts a task
 * that loads the tile from disk or over WMS, and every load puts exactly one result, possibly
 * null, on a result queue. A second thread drains that queue into Cache, so only that thread adds
 * tiles while GetValue reads them. activeRequests counts loads started but not yet drained, and
 * Stop cancels the shared token that ends both loops.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.Carto;
using Microsoft.MapPoint;
using log4net;

namespace WeltaTo.ImageConnect.WmsDem
{
    public class DemCache
    {
        /// <summary>
        /// Min and max are equal, so UpdateCache always works at level 13 whatever level it is
        /// given, and GetValue builds level-13 quadkeys.
        /// </summary>
        public const int MinAllowedDemLevel = 13;
        public const int MaxAllowedDemLevel = 13;
        private static readonly ILog logger = AddInLogging.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Shared between the response thread, which adds tiles, and callers of GetValue and
        /// UpdateCache; LRUCache synchronizes its public methods.
        /// </summary>
        public LRUCache<DemTile> Cache { get; private set; }
        /// <summary>
        /// Maximum tile count of the memory cache; once it is reached, each Add evicts the least
        /// recently used tile.
        /// </summary>
        private int capacity;
        private NetworkCredential credential;
        private string connectId;
        private string endpoint;

        private Thread demRequestsThread;
        private Thread demResponsesThread;
        /// <summary>
        /// Quadkeys wait here until the request thread takes them; a quadkey queued twice is loaded
        /// twice.
        /// </summary>
        private BlockingCollection<string> queuedRequests = new BlockingCollection<string>();
        /// <summary>
        /// Holds one entry per finished load, null when the load failed; only the response thread
        /// consumes it.
        /// </summary>
        private BlockingCollection<DemTile> queuedResults = new BlockingCollection<DemTile>();
        private CancellationTokenSource cancellationTokenSource;
        private CancellationToken cancellationToken;
        /// <summary>
        /// Raised when the request thread starts a load and lowered when the response thread takes
        /// its result, always through Interlocked. Keys still waiting in queuedRequests are not
        /// counted.
        /// </summary>
        private int activeRequests;
        /// <summary>
        /// The first 4 and next 4 quadkey digits name the two folder levels of the disk cache, so
        /// keys shorter than 8 digits are never read from disk.
        /// </summary>
        private int cacheL1KeyLength = 4;
        private int cacheL2KeyLength = 4;
        private const string dgCacheFolder = @"DGDemCache";
        /// <summary>
        /// Static, so one disk cache folder is shared by every DemCache in the process; null means
        /// no disk cache is used.
        /// </summary>
        private static string cacheFolder { get; set; }

        public DemCache(
            NetworkCredential credential,
            string connectId,
            int capacity,
            string endpoint
            )
        {
            this.credential = credential;
            this.connectId = connectId;
            this.capacity = capacity;
            this.endpoint = endpoint;

            // Runs before the threads start, so load tasks see cacheFolder either already set or
            // left null.
            InitializeDiskCache();
            Cache = new LRUCache<DemTile>(capacity);

            // One token is shared by both threads and every load task, so a single Stop reaches
            // them all.
            cancellationTokenSource = new CancellationTokenSource();
            cancellationToken = cancellationTokenSource.Token;

            demRequestsThread = new Thread(ProcessDemRequests);
            demRequestsThread.SetApartmentState(ApartmentState.STA);
            demRequestsThread.Name = "ProcessDemRequests";
            demRequestsThread.Start();

            demResponsesThread = new Thread(ProcessDemResponses);
            demResponsesThread.SetApartmentState(ApartmentState.STA);
            demResponsesThread.Name = "ProcessDemResponses";
            demResponsesThread.Start();
        }

        public void Stop()
        {
            // Both loops block in Take with this token, which throws OperationCanceledException on
            // cancel; their catch blocks log it and the threads exit. Loads already started
            // receive the cancelled token too.
            this.cancellationTokenSource.Cancel();
        }

        static void InitializeDiskCache()
        {
            // Once a folder has been found, later instances reuse it; after a failure it stays
            // null and the next constructor tries again.
            if (cacheFolder != null) {
                return;
            }

            string child = null;
            IMapCooker mapCooker = new MapCookerClass();
            mapCooker.Connect(null, null, ArcMap.Document.FocusMap);
            if (mapCooker.Path != null) {
                logger.Info("Cache path from MapCooker = " + mapCooker.Path);
                string parent = mapCooker.Path;
                // Trailing backslashes must go first, because GetDirectoryName of "A\B\cache\"
                // returns "A\B\cache" rather than the parent. After trimming, "A\B\cache" yields
                // "A\B", and the cache goes in "A\B\DGDemCache".
                parent = Regex.Replace(parent, @"\\+$", ""); // Get rid of any trailing slashes
                parent = Path.GetDirectoryName(parent);
                if (Directory.Exists(parent)) {
                    child = Path.Combine(parent, dgCacheFolder);
                    if (!Directory.Exists(child)) {
                        try {
                            Directory.CreateDirectory(child);
                        }
                        catch (Exception) {
                        }
                    }
                    // Checked again because a CreateDirectory failure above is swallowed; only a
                    // folder that really exists is used.
                    if (Directory.Exists(child)) {
                        cacheFolder = child;
                        logger.Info("Using dem cache folder " + cacheFolder);
                        return;
                    }
                }
            }
            logger.Info("Could not set dem cache folder from map cooker.  No disk cache will be used");
        }

        public static void DeleteDiskCache()
        {
            try {
                if (cacheFolder == null) {
                    // We don't know where the cache is.
                    return;
                }
                logger.Info("Deleting DEM cache folder " + cacheFolder);
                // Only the contents are removed, so the folder itself stays and cacheFolder
                // remains valid. A failed delete is skipped and the rest continue.
                foreach (string dir in Directory.GetDirectories(cacheFolder)) {
                    try {
                        Directory.Delete(dir, true);
                    }
                    catch (Exception) {
                    }
                }
                foreach (string file in Directory.GetFiles(cacheFolder)) {
                    try {
                        File.Delete(file);
                    }
                    catch (Exception) {
                    }
                }
            }
            catch (Exception) {
            }
        }

        public bool GetValue(double mercatorX, double mercatorY, ref short value)
        {
            double tileX, tileY;
            // The point becomes fractional tile coordinates at level 13, truncated below to the
            // containing tile's indexes.
            TileSystem.MercatorToTileXY(mercatorX, mercatorY, MinAllowedDemLevel, out tileX, out tileY);
            string quadKey = TileSystem.TileXYToQuadKey((int)tileX, (int)tileY, MinAllowedDemLevel);
            // Returns the cached tile whose quadkey is the longest prefix of this one, so a
            // shallower tile covering the point would also answer. The call also marks that tile
            // as most recently used.
            DemTile demTile = Cache.GetDeepestPrefixOf(quadKey);
            if (demTile == null) {
                return false;
            }

            // A cached tile may lack elevation data, and then it yields no value.
            if (demTile.Dem == null) {
                return false;
            }

            // The column counts from the tile's west edge and the row from its north edge, since
            // Mercator Y grows northward. For a point 25% across and 10% down, pixelX = (int)(256
            // * 0.25) = 64 and pixelY = (int)(256 * 0.1) = 25.
            int pixelX = (int)(DemTile.TilePixels * (mercatorX - demTile.MinMercatorX) / (demTile.MaxMercatorX - demTile.MinMercatorX));
            int pixelY = (int)(DemTile.TilePixels * (demTile.MaxMercatorY - mercatorY) / (demTile.MaxMercatorY - demTile.MinMercatorY));
            // Row-major order: continuing the example, the index is 256 * 25 + 64 = 6464.
            value = demTile.Dem[DemTile.TilePixels * pixelY + pixelX];
            return true;
        }

        public bool RequestsInProgress() 
        {
            // Only started loads count, so this can be false while quadkeys still wait in
            // queuedRequests.
            return this.activeRequests > 0;
        }

        public void UpdateCache(
            double minLongitude,
            double maxLongitude,
            double minLatitude,
            double maxLatitude,
            int level
            )
        {
            // Clamping to the range 13..13 turns any requested level into 13.
            level = Math.Max(level, MinAllowedDemLevel);
            level = Math.Min(level, MaxAllowedDemLevel);

            int colmin, colmax, rowmin, rowmax;
            // Tile rows grow southward, so the minimum latitude gives the largest row and the
            // maximum latitude the smallest.
            TileSystem.LatLongToTileXY(minLatitude, minLongitude, level, out colmin, out rowmax);
            TileSystem.LatLongToTileXY(maxLatitude, maxLongitude, level, out colmax, out rowmin);

            // Used only for logging; for columns 10..12 and rows 20..21 it is 3 * 2 = 6.
            var n_tiles = (colmax - colmin + 1) * (rowmax - rowmin + 1);
            logger.Info("Updating cache " + n_tiles + " tiles");

            var n_requested = 0;
            for (int col = colmin; col <= colmax; col++) {
                for (int row = rowmin; row <= rowmax; row++) {
                    var quadkey = TileSystem.TileXYToQuadKey(col, row, level);
                    // Only the memory cache is checked. A tile already queued or loading but not
                    // yet drained is queued again, and disk-cached tiles are queued so the load
                    // task can read them from disk.
                    if (Cache.Get(quadkey) == null) {
                        this.queuedRequests.Add(quadkey);
                        n_requested++;
                    }
                }
            }
            logger.Info("Requested " + n_requested + " tiles");
        }

        private void ProcessDemRequests()
        {
            try {
                logger.Info("Entering dem request thread");
                while(true) {

                    // See if we need to stop processing tasks
                    if(this.cancellationToken.IsCancellationRequested) {
                        break;
                    }

                    // Get a quadkey for a DEM tile to load
                    string quadkey = this.queuedRequests.Take(this.cancellationToken);
                    logger.Info("Starting task for DEM load quadkey " + quadkey);
                    // Counted before the task starts, so the response thread cannot decrement for
                    // this load before it has been counted.
                    Interlocked.Increment(ref this.activeRequests);
                    // Loads run concurrently on the thread pool, so this thread goes straight back
                    // to the queue without waiting.
                    Task.Factory.StartNew(() => this.LoadDemTile(quadkey, this.cancellationToken), TaskCreationOptions.None);
                }
            }
            catch (Exception e) {
                logger.Info("ProcessDemRequests Exception:  " + e.Message);
            }
            logger.Info("Exiting dem request thread");
        }

        async void LoadDemTile(string quadkey, CancellationToken cancellationToken)
        {
            // BEWARE:  This method may run after the plugin has been unloaded
            DemTile demTile = null;
            // Set when ReadDemTileFromDiskCache has already queued the tile, so the finally block
            // adds no second result and activeRequests stays balanced.
            bool queuedFromDiskCache = false;
            try {
                logger.Info("Loading DEM tile " + quadkey);
                // Look for the tile in the disk cache.
                if (ReadDemTileFromDiskCache(quadkey)) {
                    // The previous method created a dem tile and returned true.
                    queuedFromDiskCache = true;
                    return;
                }

                // We have not found the tile in the disk cache.  Request it.
                string user = this.credential == null ? null : this.credential.UserName;
                string password = this.credential == null ? null : this.credential.Password;
                var wmsDemRequest = new WmsDemRequest(user, password, this.connectId, this.endpoint);
                int tileX, tileY, level;
                TileSystem.QuadKeyToTileXY(quadkey, out tileX, out tileY, out level);
                // ConfigureAwait(false) lets the rest of the method continue on a pool thread; the
                // result is handed over through queuedResults.
                demTile = await wmsDemRequest.Request(tileX, tileY, level, cancellationToken).ConfigureAwait(false);
                // The response thread keys Cache by QuadKey, so it is set on every returned tile,
                // whether or not it has an error.
                demTile.QuadKey = quadkey;

                // Tiles with Error are not written to disk, but they still go to queuedResults and
                // from there into Cache.
                if (demTile.Error) {
                    logger.Error("DEM tile " + quadkey + " error:  " + demTile.ErrorMessage);
                } else {
                    // Save the tile in the disk cache
                    WriteDemTileToDiskCache(demTile);
                }
            } catch (Exception e) {
                logger.Error("Exception requesting dem tile " + quadkey, e);
                Utility.LogException(logger, e);
            } finally {
                // Add the result to this.queuedResults, even if there was an exception
                // where demTile is null.
                if (!queuedFromDiskCache) {
                    // Exactly one result per load reaches the response thread, which lowers
                    // activeRequests for each one; a null result is counted but not cached.
                    this.queuedResults.Add(demTile);
                }
            }
        }

        private void ProcessDemResponses()
        {
            try {
                logger.Info("Entering dem response thread");
                while(true) {

                    // See if we need to stop processing tasks
                    if(this.cancellationToken.IsCancellationRequested) {
                        break;
                    }

                    // Get a loaded DEM tile
                    DemTile demTile = this.queuedResults.Take(this.cancellationToken);
                    // Decrements for every result, null or not, matching the single increment made
                    // by the request thread.
                    Interlocked.Decrement(ref this.activeRequests);
                    logger.Info("Active requests = " + this.activeRequests);
                    if (demTile != null) {
                        logger.Info("Got dem tile response " + demTile.QuadKey);
                        // Add replaces any existing entry for the same quadkey, so a tile loaded
                        // twice is cached once.
                        this.Cache.Add(demTile.QuadKey, demTile);
                        demTile = null;
                    }
                }
            }
            catch(Exception e) {
                logger.Info("ProcessDemResponses Exception:  " + e.Message);
            }

            logger.Info("Exiting dem response thread");
        }

        // Attempt to read a dem tile from the disk cache.
        // If success, then add the tile to this.queuedResults so it will be added to the memory cache.
        // If failure, then return false.
        bool ReadDemTileFromDiskCache(string quadkey)
        {
            if (quadkey == null) {
                throw new ArgumentNullException("quadkey");
            }
            // GetDemTileBasename needs at least 8 digits to build the two folder names.
            if (quadkey.Length < cacheL1KeyLength + cacheL2KeyLength) {
                return false;
            }
            if (cacheFolder == null) {
                return false;
            }
            try {
                var baseName = GetDemTileBasename(quadkey);
                var imageFileName = baseName + ".bil";
                if (!File.Exists(imageFileName)) {
                    return false;
                }
                // FileShare.Read lets other load tasks open the same file at the same time.
                using (var stream = new FileStream(imageFileName, FileMode.Open, FileAccess.Read, FileShare.Read)) {
                    if (stream.Length < DemTile.BilSizeBytes) {
                        return false; // cut short, e.g. by an interrupted write: fetched and written again
                    }
                    byte[] bytes = new byte[DemTile.BilSizeBytes];
                    stream.Read(bytes, 0, DemTile.BilSizeBytes);
                    var dem = new short[DemTile.BilSizePixels];
                    for (int i=0; i < DemTile.BilSizePixels; i++) {
                        // Each pixel takes two bytes, so pixel 3 comes from bytes 6 and 7.
                        // BitConverter uses the machine's byte order, which on little-endian
                        // machines matches the "byteorder I" header the writer emits.
                        dem[i] = BitConverter.ToInt16(bytes, 2*i);
                    }
                    var demTile = new DemTile();
                    demTile.Dem = dem;
                    demTile.QuadKey = quadkey;
                    // Bounds are rebuilt from the quadkey because the BIL file holds only
                    // elevation values.
                    demTile.SetBoundsFromQuadkey();
                    // The tile is queued here rather than returned, so the caller must not queue a
                    // result of its own once this returns true.
                    this.queuedResults.Add(demTile);
                    return true;
                }
            } catch (Exception) {
                return false;
            }
        }

        bool WriteDemTileToDiskCache(DemTile demTile)
        {
            if (demTile == null) {
                throw new ArgumentNullException("demTile");
            }

            if (cacheFolder == null) {
                return false;
            }

            if (demTile.RawDem == null) {
                return false;
            }

            var baseName = GetDemTileBasename(demTile.QuadKey);
            var imageFileName = baseName + ".bil";
            var headerFileName = baseName + ".hdr";

            // A complete file already on disk is kept; one shorter than 131072 bytes is rewritten.
            if (File.Exists(imageFileName) && new FileInfo(imageFileName).Length >= DemTile.BilSizeBytes) {
                return true;
            }

            // This is the second-level group folder, e.g. cacheFolder\0231\1023 for quadkey
            // 0231102312031.
            var directory = Path.GetDirectoryName(baseName);
            if (!Directory.Exists(directory)) {
                try {
                    Directory.CreateDirectory(directory);
                } catch (Exception) {
                    return false;
                }
            }

            try {
                using (var imageStream = new FileStream(imageFileName, FileMode.Create, FileAccess.Write)) {
                    imageStream.Write(demTile.RawDem, 0, DemTile.BilSizeBytes);
                    // Once the raw bytes are on disk, only Dem stays on the tile, which drops its
                    // reference to the byte copy.
                    demTile.RawDem = null;
                }
                using (var headerStream = new FileStream(headerFileName, FileMode.Create, FileAccess.Write)) {
                    using (var writer = new StreamWriter(headerStream, Encoding.ASCII)) {
                        int tileX, tileY, level;
                        TileSystem.QuadKeyToTileXY(demTile.QuadKey, out tileX, out tileY, out level);
                        double mercatorX, mercatorY;
                        TileSystem.TileXYToMercator(tileX, tileY, level, out mercatorX, out mercatorY);
                        double groundResolution = TileSystem.PixelSizeMeters(level);
                        writer.WriteLine("nrows " + DemTile.TilePixels);
                        writer.WriteLine("ncols " + DemTile.TilePixels);
                        writer.WriteLine("nbands " + DemTile.ImageBands);
                        // ImageDepth is 2 bytes, so this writes nbits 16.
                        writer.WriteLine("nbits " + (8 * DemTile.ImageDepth));
                        writer.WriteLine("pixeltype signedint");
                        writer.WriteLine("byteorder I");
                        writer.WriteLine("layout bil");
                        // ulxmap and ulymap locate the centre of the upper-left pixel, half a
                        // pixel east of the tile's west edge and half a pixel south of its north
                        // edge. The "R" format with the invariant culture writes a round-trippable
                        // value with a dot as the decimal separator in any locale.
                        writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "ulxmap {0:R}", mercatorX + groundResolution / 2.0));
                        writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "ulymap {0:R}", mercatorY - groundResolution / 2.0));
                        writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "xdim {0:R}", groundResolution));
                        writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "ydim {0:R}", groundResolution));
                    }
                }
                return true;
            } catch (Exception) {
                return false;
            }
        }

        string GetDemTileBasename(string quadkey) {
            string groupL1 = quadkey.Substring(0, cacheL1KeyLength); // First level group selects a top-level folder
            string groupL2 = quadkey.Substring(cacheL1KeyLength, cacheL2KeyLength); // Second level group selects a sub-folder
            // For quadkey 0231102312031 this gives cacheFolder\0231\1023\0231102312031, to which
            // callers append .bil or .hdr.
            return Path.Combine(cacheFolder, groupL1, groupL2, quadkey);
        }
    }
}
