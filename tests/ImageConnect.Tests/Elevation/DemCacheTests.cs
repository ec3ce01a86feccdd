/*
 * Checks the elevation tile cache. The tiles covering an extent are fetched, written as .bil and
 * .hdr pairs to a folder beside the MapCooker path, and read back from disk once the server is
 * gone. A tile the server refuses gives no value and leaves no file. A request started under a
 * comma-decimal culture is still served. Heights are compared with Terrain.ElevationAtMercator,
 * and each test touches AddInSession.Application first so that the shared session exists.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ESRI.ArcGIS.Carto;
using ImageConnect.Tests.AddIn;
using ImageConnect.Tests.Library;
using ImageryServices;
using WeltaTo.ImageConnect.WmsDem;
using Xunit;

namespace ImageConnect.Tests.Elevation
{
    public class DemCacheTests
    {
        // lon -105.00..-104.97, lat 39.73..39.75 (Denver) lies on these four level-13 tiles (x 1706-1707, y 3108-3109).
        static readonly string[] DenverTiles = { "0231010301210", "0231010301211", "0231010301212", "0231010301213" };
        static readonly string CacheFolder = Path.Combine(Path.GetDirectoryName(new MapCookerClass().Path), "DGDemCache");
        /// <summary>
        /// Pixel is the Web Mercator width 2πR spread over 8192 tiles of 256 pixels at level 13,
        /// about 19.11 m.
        /// </summary>
        const double Half = Math.PI * 6378137, Pixel = 2 * Half / 8192 / 256;
        // The centre of pixel (col 100, row 50) of tile x 1707, y 3109, in Web Mercator metres.
        const double X = -Half + (1707 * 256 + 100.5) * Pixel, Y = Half - (3109 * 256 + 50.5) * Pixel;

        /// <summary>
        /// Builds a cache, asks for the Denver extent at level 13, waits until all four tiles are
        /// in memory, then stops the cache.
        /// </summary>
        static DemCache Fetch(string connectId, string endpoint)
        {
            var cache = new DemCache(null, connectId, 100, endpoint);
            cache.UpdateCache(-105.0, -104.97, 39.73, 39.75, 13);
            Assert.True(ElevationAccount.WaitFor(() => DenverTiles.All(q => cache.Cache.Get(q) != null)));
            cache.Stop();
            return cache;
        }

        static string[] CachedFiles(string extension)
        {
            return Directory.GetFiles(CacheFolder, "*" + extension, SearchOption.AllDirectories).Select(Path.GetFileNameWithoutExtension).OrderBy(n => n).ToArray();
        }

        [Fact]
        public void TheTilesOfAnExtentAreFetchedKeptOnDiskAndReadBackWithoutTheServer()
        {
            Assert.NotNull(AddInSession.Application);
            new DemCache(null, AddInSession.CommercialConnectId, 1, "http://127.0.0.1:1").Stop();
            DemCache.DeleteDiskCache();
            // A server of its own, so it can be stopped without touching the session's shared
            // server.
            var server = new ImageryServer();
            server.Start(0, null);
            var fetched = Fetch(AddInSession.CommercialConnectId, server.BaseUrl);
            server.Stop();

            Assert.Equal(DenverTiles, CachedFiles(".bil"));
            Assert.Equal(DenverTiles, CachedFiles(".hdr"));
            // 131072 = 256 × 256 × 2 bytes: one 16-bit sample per pixel.
            Assert.All(Directory.GetFiles(CacheFolder, "*.bil", SearchOption.AllDirectories), f => Assert.Equal(131072, new FileInfo(f).Length));
            short served = 0, reread = 0;
            Assert.True(fetched.GetValue(X, Y, ref served));
            Assert.Equal(Terrain.ElevationAtMercator(X, Y), served);

            // The server is gone: a new cache can only have these tiles from the disk.
            var fromDisk = Fetch(AddInSession.CommercialConnectId, server.BaseUrl);
            Assert.True(fromDisk.GetValue(X, Y, ref reread));
            Assert.Equal(served, reread);
        }

        [Fact]
        public async Task ATileTheServerRefusesGivesNoValueAndIsNotKept()
        {
            Assert.NotNull(AddInSession.Application);
            var refused = await new WmsDemRequest(null, null, "no-such-account", AddInSession.Server.BaseUrl).Request(1707, 3109, 13, CancellationToken.None);
            Assert.True(refused.Error);
            // The server's refusal text comes back as ErrorMessage.
            Assert.Equal("Unknown or missing CONNECTID", refused.ErrorMessage);

            new DemCache(null, AddInSession.CommercialConnectId, 1, "http://127.0.0.1:1").Stop();
            DemCache.DeleteDiskCache();
            // Fetch's wait still succeeds, since it only needs each tile to be non-null in memory,
            // yet GetValue finds nothing and no file reaches the disk.
            var cache = Fetch("no-such-account", AddInSession.Server.BaseUrl);
            short value = 0;
            Assert.False(cache.GetValue(X, Y, ref value));
            Assert.Empty(CachedFiles(".bil"));
        }

        [Fact]
        public async Task ATileRequestedOnACommaDecimalMachineIsServed()
        {
            Assert.NotNull(AddInSession.Application);
            Task<DemTile> request = null;
            // The request is only started inside UnderGermanCulture, and it is awaited after that
            // call returns.
            OgcUtilityTests.UnderGermanCulture(() => request = new WmsDemRequest(null, null, AddInSession.CommercialConnectId, AddInSession.Server.BaseUrl).Request(1707, 3109, 13, CancellationToken.None));

            var tile = await request;
            Assert.False(tile.Error, tile.ErrorMessage);
            // Dem holds 256 samples per row, so row 50, column 100 is index 50 × 256 + 100 =
            // 12900.
            Assert.Equal(Terrain.ElevationAtMercator(X, Y), tile.Dem[50 * 256 + 100]);
        }
    }
}
