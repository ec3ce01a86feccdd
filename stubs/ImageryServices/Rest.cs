// Stands in for the imagery service's REST parts: the library (/library/api/: orders kept in memory,
// generated downloads), the source-package revision (/myWeltaTo/mosaicsadv/mosaic/{guid}/revision)
// and the catalog's product list (/catalogservice/rest/basicProducts), all JSON.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.Script.Serialization;

namespace ImageryServices
{
    /// <summary>A library request (an order) and its items, one per feature id.</summary>
    public class LibraryOrder
    {
        public int Id;
        public string ConnectId, Name, RequestOptions, Time;
        public List<LibraryItem> Items = new List<LibraryItem>();
    }

    public class LibraryItem
    {
        public int Id;
        public string Name, FeatureId;
        public long Size;
    }

    public partial class ImageryServer
    {
        readonly List<LibraryOrder> orders = new List<LibraryOrder>();
        int lastOrderId = 1000, lastItemId = 5000;

        /// <summary>
        /// The library. JSON shapes as the add-in's models read them, except that where a list holds
        /// exactly one element (the items of a request, the requests of a list) the service sends that
        /// element alone, as the real service does; the add-in's FixEVLibraryJson wraps it back.
        /// Item content: byte k of item i is (byte)(31 * k + i); its size is one byte per requested
        /// pixel (width * height), kept between 1 KiB and 1 MiB.
        /// </summary>
        void Library(Exchange x, string rest)
        {
            var parts = rest.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            bool list = parts.Length == 2 && parts[0] == "requests" && parts[1] == "pagedRequests";
            var account = FindAccount(x.Query["connectId"]);
            if (account == null) { LibraryError(x, 403, list, "Unknown or missing connectId"); return; }
            if (!Authorized(account, x.Request)) { x.Challenge(); LibraryError(x, 401, list, "Basic credentials of this account are required"); return; }
            string method = x.Request.HttpMethod;
            int id, itemId;

            if (parts.Length == 1 && parts[0] == "requests" && method == "PUT")
                AddToLibrary(x, account);
            else if (list && method == "GET")
            {
                List<Dictionary<string, object>> mine;
                long size;
                lock (sync)
                {
                    var own = orders.Where(o => o.ConnectId == account.ConnectId).OrderByDescending(o => o.Id).ToList();
                    mine = own.Select(o => OrderJson(x, account, o)).ToList();
                    size = own.Sum(o => o.Items.Sum(i => i.Size));
                }
                x.SendJson(200, new Dictionary<string, object> { { "JsonResult", new Dictionary<string, object> {
                    { "data", new Dictionary<string, object> { { "totalCount", mine.Count }, { "sizeInBytes", size },
                        { "libraryRequests", new object[] { new Dictionary<string, object> { { "LibraryRequest", OneOrMany(mine) } } } } } },
                    { "Status", "Success" }, { "total", mine.Count }, { "page", 1 } } } });
            }
            else if (parts.Length == 2 && parts[0] == "request" && int.TryParse(parts[1], out id) && (method == "GET" || method == "DELETE"))
            {
                LibraryOrder order;
                lock (sync)
                {
                    order = orders.FirstOrDefault(o => o.Id == id && o.ConnectId == account.ConnectId);
                    if (order != null && method == "DELETE") orders.Remove(order);
                }
                if (order == null) LibraryError(x, 404, false, "No library request " + id);
                else
                {
                    var json = OrderJson(x, account, order);
                    if (method == "DELETE") json["status"] = "Deleted";
                    x.SendJson(200, new Dictionary<string, object> { { "LibraryRequest", json } });
                }
            }
            else if (method == "GET" && parts.Length == 3 && parts[0] == "request" && (parts[1] == "tar" || int.TryParse(parts[1], out id)) && int.TryParse(parts[2], out itemId))
            {
                bool tar = parts[1] == "tar";
                if (tar) id = itemId;
                else int.TryParse(parts[1], out id);
                LibraryOrder order;
                lock (sync) order = orders.FirstOrDefault(o => o.Id == id && o.ConnectId == account.ConnectId);
                var item = order == null || tar ? null : order.Items.FirstOrDefault(i => i.Id == itemId);
                if (order == null || (!tar && item == null))
                    LibraryError(x, 404, false, "No library request " + id + (tar ? "" : " item " + itemId));
                else
                    x.Send(200, "application/octet-stream", tar ? Tar(order) : ItemContent(item));
            }
            else
                LibraryError(x, 404, list, "No library resource " + method + " " + rest);
        }

        void AddToLibrary(Exchange x, Account account)
        {
            Dictionary<string, object> request = null;
            try { request = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(x.Body)["LibraryRequest"] as Dictionary<string, object>; }
            catch (Exception) { }
            if (request == null) { LibraryError(x, 400, false, "The body must be {\"LibraryRequest\":{...}}"); return; }

            // requestOptions: name=...;format=N;tileSize=N;...;width=N;height=N;featureIds=a,b;rpmClipEnabled=True
            var options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in ((request.ContainsKey("requestOptions") ? request["requestOptions"] as string : null) ?? "").Split(';'))
                if (pair.Contains("=")) options[pair.Substring(0, pair.IndexOf('=')).Trim()] = pair.Substring(pair.IndexOf('=') + 1);
            string featureIds, widthText, heightText, formatText;
            var ids = (options.TryGetValue("featureIds", out featureIds) ? featureIds : "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToList();
            if (ids.Count == 0) { LibraryError(x, 400, false, "requestOptions has no featureIds"); return; }
            var catalog = Data.Features.Where(f => f.Type == "FinishedFeature").Select(f => f.Get("FeatureId")).ToList();
            var unknown = ids.FirstOrDefault(i => !catalog.Contains(i, StringComparer.OrdinalIgnoreCase));
            if (unknown != null) { LibraryError(x, 400, false, "Unknown feature id " + unknown); return; }
            int width, height, format;
            int.TryParse(options.TryGetValue("width", out widthText) ? widthText : "", out width);
            int.TryParse(options.TryGetValue("height", out heightText) ? heightText : "", out height);
            int.TryParse(options.TryGetValue("format", out formatText) ? formatText : "", out format);
            long size = Math.Min(Math.Max((long)width * height, 1024), 1 << 20);
            string extension = format == 1 ? ".jpg" : format == 5 || format == 6 ? ".ntf" : format >= 7 ? ".rpf" : ".tif";
            string name = request.ContainsKey("name") ? request["name"] as string : null;

            LibraryOrder order;
            lock (sync)
            {
                order = new LibraryOrder
                {
                    Id = ++lastOrderId, ConnectId = account.ConnectId, RequestOptions = (string)request["requestOptions"],
                    Name = string.IsNullOrEmpty(name) ? (options.ContainsKey("name") ? options["name"] : "Library request " + (lastOrderId)) : name,
                    Time = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"),
                };
                foreach (var featureId in ids)
                    order.Items.Add(new LibraryItem { Id = ++lastItemId, FeatureId = featureId, Name = featureId + extension, Size = size });
                orders.Add(order);
            }
            x.SendJson(200, new Dictionary<string, object> { { "LibraryRequest", OrderJson(x, account, order) } });
        }

        static Dictionary<string, object> OrderJson(Exchange x, Account account, LibraryOrder o)
        {
            long size = o.Items.Sum(i => i.Size);
            return new Dictionary<string, object>
            {
                { "id", o.Id }, { "memberAccountId", account.MemberAccountId }, { "memberUserId", account.MemberUserId },
                { "name", o.Name }, { "percentComplete", 100 },
                { "requestItems", new object[] { new Dictionary<string, object> { { "LibraryRequestItem", OneOrMany(o.Items.Select(i => (object)new Dictionary<string, object>
                    {
                        { "id", i.Id }, { "libraryRequestId", o.Id }, { "retrievePath", "request/" + o.Id + "/" + i.Id }, { "name", i.Name },
                        { "sizeInBytes", i.Size }, { "lastModifiedBy", account.User ?? account.Name }, { "lastModifiedTime", o.Time },
                        { "requestSizeString", SizeString(i.Size, "{0:0.00} {1}") }, { "requestSizeSmallString", SizeString(i.Size, "{0:0} {1}") },
                    }).ToList()) } } } },
                { "requestOptions", o.RequestOptions }, { "status", "Completed" }, { "requestTime", o.Time }, { "requestSize", size },
                { "lastModifiedTime", o.Time }, { "wpsStatusUrl", x.BaseUrl + LibraryPath + "request/" + o.Id + "/?connectId=" + o.ConnectId },
            };
        }

        /// <summary>The one element alone, else the list as an array.</summary>
        static object OneOrMany<T>(List<T> items)
        {
            return items.Count == 1 ? (object)items[0] : items.ToArray();
        }

        static string SizeString(long bytes, string format)
        {
            return bytes >= 1 << 20 ? string.Format(ServiceData.Inv, format, bytes / 1048576.0, "MB") : string.Format(ServiceData.Inv, format, bytes / 1024.0, "KB");
        }

        static void LibraryError(Exchange x, int status, bool list, string message)
        {
            x.SendJson(status, list
                ? new Dictionary<string, object> { { "JsonResult", new Dictionary<string, object> { { "data", null }, { "Status", "Errored" }, { "message", message }, { "total", 0 }, { "page", 0 } } } }
                : new Dictionary<string, object> { { "LibraryRequest", new Dictionary<string, object> { { "id", 0 }, { "status", "Errored" }, { "message", message } } } });
        }

        static byte[] ItemContent(LibraryItem item)
        {
            var bytes = new byte[item.Size];
            for (long k = 0; k < bytes.Length; k++) bytes[k] = (byte)(31 * k + item.Id);
            return bytes;
        }

        /// <summary>A ustar archive of the order's items.</summary>
        static byte[] Tar(LibraryOrder order)
        {
            var tar = new List<byte>();
            foreach (var item in order.Items)
            {
                var header = new byte[512];
                Action<int, string> put = (offset, text) => Encoding.ASCII.GetBytes(text, 0, text.Length, header, offset);
                put(0, item.Name);
                put(100, "0000644");
                put(108, "0000000");
                put(116, "0000000");
                put(124, Convert.ToString(item.Size, 8).PadLeft(11, '0'));
                put(136, Convert.ToString((long)(DateTime.Parse(order.Time).ToUniversalTime() - new DateTime(1970, 1, 1)).TotalSeconds, 8).PadLeft(11, '0'));
                put(148, "        ");
                header[156] = (byte)'0';
                put(257, "ustar");
                put(263, "00");
                put(148, Convert.ToString(header.Sum(b => (int)b), 8).PadLeft(6, '0') + "\0 ");
                tar.AddRange(header);
                tar.AddRange(ItemContent(item));
                tar.AddRange(new byte[(512 - item.Size % 512) % 512]);
            }
            tar.AddRange(new byte[1024]);
            return tar.ToArray();
        }

        void SourcePackageRevision(Exchange x, string rest)
        {
            var parts = rest.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            Guid id = Guid.Empty;
            var account = FindAccount(x.Query["connectId"]);
            Action<int, bool, string, object> send = (status, success, message, version) =>
                x.SendJson(status, new Dictionary<string, object> { { "success", success }, { "mosaicId", id },
                    { "version", version }, { "message", message } });
            if (parts.Length != 2 || parts[1] != "revision" || !Guid.TryParse(parts[0], out id)) send(404, false, "No such resource: " + x.Path, null);
            else if (account == null) send(403, false, "Unknown or missing connectId", null);
            else if (!Authorized(account, x.Request)) { x.Challenge(); send(401, false, "Unauthenticated access is not permitted.", null); }
            else
            {
                var mosaic = Data.Mosaics.FirstOrDefault(m => m.Id == id);
                if (mosaic == null) send(404, false, "Mosaic " + id + " not found", null);
                else send(200, true, mosaic.Version.ToString(ServiceData.Inv), mosaic.Version);
            }
        }

        /// <summary>The product types of the catalog. A Basic user, if one is sent, must be an account's.</summary>
        void BasicProducts(Exchange x)
        {
            string header = x.Request.Headers["Authorization"];
            string pair = null;
            if (header != null && header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                try { pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim())); } catch (FormatException) { }
            if (pair != null && pair != ":" && !Data.Accounts.Values.Any(a => a.User != null && pair == a.User + ":" + a.Password))
            {
                x.Challenge();
                x.SendJson(401, new Dictionary<string, object> { { "message", "Unauthenticated access is not permitted." } });
                return;
            }
            x.SendJson(200, Data.Features.Where(f => f.Type == "FinishedFeature").Select(f => f.Get("ProductType"))
                .Where(p => p != null).Distinct().OrderBy(p => p, StringComparer.Ordinal).ToArray());
        }
    }
}
