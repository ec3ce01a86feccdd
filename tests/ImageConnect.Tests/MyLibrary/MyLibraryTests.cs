/*
 * Exercises My Library against the library service after LibraryLogin: listing, deleting and
 * downloading orders. Library empties the account, deleting every existing order, and then places
 * one order per id list, so each test sees only its own orders. MyLibrary resolves the shared view
 * model and refreshes its list. Progress records what a download reports and can cancel it. That
 * lets the tests check file sizes, progress totals and the cleanup after a cancel or an error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using GalaSoft.MvvmLight.Ioc;
using ImageConnect.Tests.AddIn;
using WeltaTo.ImageConnect.Models;
using WeltaTo.ImageConnect.Services;
using WeltaTo.ImageConnect.ViewModel;
using Xunit;

namespace ImageConnect.Tests.MyLibrary
{
    // J19 and P13: My Library's list, delete and downloads against the stand-in library service.
    public class MyLibraryTests
    {
        const string Denver1 = "814fd2f0-1cd1-4674-b992-946a6d29307e", Denver2 = "350facf0-3638-4651-a15f-c66b89180b74";

        // The progress window's part: what the download tells it, and the user's Cancel after the first bytes.
        class Progress : IDownloadProgress
        {
            /// <summary>
            /// When set, every reported byte count also sets WasCancelled, so the download is
            /// cancelled after its first report.
            /// </summary>
            public bool CancelAfterFirstBytes;
            /// <summary>
            /// Counts CancelCompleted calls; a cancelled download is expected to make exactly one.
            /// </summary>
            public int CancelsCompleted;
            /// <summary>
            /// Each TotalBytesRead assignment is appended here; reading TotalBytesRead returns the
            /// last one, or 0 before any.
            /// </summary>
            public List<long> Reported = new List<long>();
            public string DownloadFilename { get; set; }
            public long TotalBytesRead { get { return Reported.LastOrDefault(); } set { Reported.Add(value); WasCancelled |= CancelAfterFirstBytes; } }
            public bool Done { get; set; }
            public bool WasCancelled { get; set; }
            public void Close() { }
            public void CancelCompleted() { CancelsCompleted++; }
        }

        // An empty library, then one order per list of feature ids (1 MiB an item: 8192 x 8192 pixels, capped).
        static RestSharpLibraryService Library(params string[][] orders)
        {
            var service = LibraryLogin.LogIn();
            var data = service.GetStatusAllLibraryRequestsAsync().Result.JsonResult.data;
            // Existing orders are read and deleted one by one, and only when totalCount is above
            // zero.
            if (data.totalCount > 0)
                foreach (var old in data.libraryRequests[0].LibraryRequest) service.DeleteFromLibraryAsync(old.id).Wait();
            // Each order is named after its item count, for example "Order 2" for two ids; the
            // options are serialized with ToString into requestOptions.
            foreach (var ids in orders)
                service.AddToLibraryAsync(new LibraryRequest { name = "Order " + ids.Length, requestOptions = new LibraryOptions
                {
                    Name = "Order", TileSize = TileSize.ts8192, Width = 8192, Height = 8192, BBox = "-105.1,39.6,-104.8,39.9", FeatureIds = ids.ToList()
                }.ToString() }).Wait();
            return service;
        }

        static ShowMyLibraryItemsViewModel MyLibrary()
        {
            // SimpleIoc returns the same instance on every call, so UpdateAllLibraryResponse
            // reloads that instance's list from the service.
            var vm = SimpleIoc.Default.GetInstance<ShowMyLibraryItemsViewModel>();
            vm.UpdateAllLibraryResponse();
            return vm;
        }

        // The service sends one order, and an order's one item, as an object where the models want lists.
        [Fact]
        public void MyLibrary_ListsSingleAndSeveralOrdersWithTheirItems()
        {
            Library(new[] { Denver1 });
            var single = MyLibrary().AllLibraryResponse.Single();
            Assert.Equal("Order 1", single.name);
            Assert.Equal(Denver1 + ".tif", single.requestItems.Single().LibraryRequestItem.Single().name);
            // 1 << 20 is 1048576 bytes for the single item.
            Assert.Equal(1 << 20, single.ItemSizeBytes);

            Library(new[] { Denver1 }, new[] { Denver1, Denver2 });
            var orders = MyLibrary().AllLibraryResponse;
            // The order placed last is listed first: the two-item order comes before the one-item
            // order.
            Assert.Equal(new[] { 2, 1 }, orders.Select(o => o.requestItems.Single().LibraryRequestItem.Count));
        }

        [Fact]
        public void DeleteFromLibrary_RemovesTheOrder()
        {
            var service = Library(new[] { Denver1 }, new[] { Denver2 });
            var orders = MyLibrary().AllLibraryResponse;

            // The delete answer carries the removed request, whose id must match the one asked
            // for.
            Assert.Equal(orders[1].id, service.DeleteFromLibraryAsync(orders[1].id).Result.LibraryRequest.id);

            // Only the first listed order remains.
            Assert.Equal(new[] { orders[0].id }, MyLibrary().AllLibraryResponse.Select(o => o.id));
        }

        // The view's download handlers pass the order's id, or the item's order and item ids, to the view model.
        [Fact]
        public void Download_WritesTheOrderAndAnItemToFiles_TellingTheProgressWindow()
        {
            Library(new[] { Denver1, Denver2 });
            var vm = MyLibrary();
            var order = vm.AllLibraryResponse.Single();
            // Index 1 is the second item of the two-item order.
            var item = order.requestItems.Single().LibraryRequestItem[1];
            string orderFile = Path.GetTempFileName(), itemFile = Path.GetTempFileName();
            var orderProgress = new Progress();
            var itemProgress = new Progress();

            // A null item id downloads the whole order, while an item id downloads only that item.
            vm.DownloadLibraryItem(order.id, orderFile, orderProgress, null);
            vm.DownloadLibraryItem(item.libraryRequestId, itemFile, itemProgress, item.id);

            // A tar: per item a 512-byte header and its content, then two empty blocks.
            Assert.Equal(2 * (512 + (1 << 20)) + 1024, new FileInfo(orderFile).Length);
            // The second entry's header starts after the first header and content, at 512 +
            // 1048576, and begins with the item's file name.
            Assert.Equal(item.name, System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(orderFile), 512 + (1 << 20), item.name.Length));
            var bytes = File.ReadAllBytes(itemFile);
            Assert.Equal(item.sizeInBytes, bytes.Length);
            // Each item's content starts with the bytes id, id + 31 and id + 62; for example, item
            // 2 begins 2, 33, 64.
            Assert.Equal(new[] { (byte)item.id, (byte)(31 + item.id), (byte)(62 + item.id) }, bytes.Take(3));
            foreach (var p in new[] { Tuple.Create(orderProgress, orderFile), Tuple.Create(itemProgress, itemFile) })
            {
                Assert.Equal(p.Item2, p.Item1.DownloadFilename);
                // The last reported count must equal the file's length.
                Assert.Equal(new FileInfo(p.Item2).Length, p.Item1.TotalBytesRead);
                Assert.True(p.Item1.Done);
            }
            File.Delete(orderFile);
            File.Delete(itemFile);
        }

        [Fact]
        public void Download_CancelledByTheUser_LeavesNoFile()
        {
            Library(new[] { Denver1 });
            var order = MyLibrary().AllLibraryResponse.Single();
            // A fresh name that does not exist yet, so File.Exists afterwards shows that no file
            // is left behind.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".tar");
            var progress = new Progress { CancelAfterFirstBytes = true };

            MyLibrary().DownloadLibraryItem(order.id, file, progress, null);

            Assert.False(File.Exists(file));
            // At least one byte was reported before the cancel took effect, and fewer than the
            // whole 1 MiB item.
            Assert.InRange(progress.TotalBytesRead, 1, (1 << 20) - 1);
            Assert.Equal(1, progress.CancelsCompleted);
            Assert.False(progress.Done);
        }

        [Fact]
        public void Download_AnsweredWithAnErrorStatus_ThrowsAndWritesNoFile()
        {
            Library();
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".tar");
            var progress = new Progress();

            // In an empty library order 1 does not exist; the error status surfaces as
            // HttpRequestException.
            Assert.Throws<HttpRequestException>(() => MyLibrary().DownloadLibraryItem(1, file, progress, null));

            Assert.False(File.Exists(file));
            Assert.False(progress.Done);
        }

        // "Errored" in a request's status (get, delete, add) or in the list's status.
        [Fact]
        public void ErroredStatus_IsLibraryServiceException()
        {
            var service = Library();
            // Wait wraps the failure in an AggregateException, and the inner exception carries the
            // expected type.
            var unknownOrder = Assert.Throws<AggregateException>(() => service.GetLibraryRequestStatusAsync(1).Wait());
            Assert.IsType<LibraryServiceException>(unknownOrder.InnerException);

            // Logging in with a fresh GUID gives a connect id the service does not know.
            service = LibraryLogin.LogIn(Guid.NewGuid().ToString());
            var unknownAccount = Assert.Throws<AggregateException>(() => service.GetStatusAllLibraryRequestsAsync().Wait());
            Assert.IsType<LibraryServiceException>(unknownAccount.InnerException);
            // Logs back in with the default account so later tests start from the normal state.
            LibraryLogin.LogIn();
        }
    }
}
