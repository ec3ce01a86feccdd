// Stands in for the imagery service: one HTTP server on 127.0.0.1 answering every request the
// add-in sends (JOBS.md part B): WFS at /catalogservice/wfsaccess, WMTS at /earthservice/wmtsaccess,
// WMS elevation at /mapservice/wmsaccess, library REST under /library/api/, source-package revision
// at /myWeltaTo/mosaicsadv/mosaic/{guid}/revision, catalog REST at /catalogservice/rest/basicProducts.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Xml;
using System.Xml.Linq;

namespace ImageryServices
{
    public partial class ImageryServer
    {
        public const string WfsPath = "/catalogservice/wfsaccess";
        public const string WmtsPath = "/earthservice/wmtsaccess";
        public const string WmsPath = "/mapservice/wmsaccess";
        public const string LibraryPath = "/library/api/";
        public const string CatalogRestPath = "/catalogservice/rest/";
        public const string MosaicPath = "/myWeltaTo/mosaicsadv/mosaic/";

        HttpListener listener;
        readonly object sync = new object();

        public ServiceData Data { get; private set; }
        public int Port { get; private set; }

        /// <summary>http://127.0.0.1:{port}, with no trailing slash (what ServiceEndpointBase takes).</summary>
        public string BaseUrl { get { return "http://127.0.0.1:" + Port; } }

        /// <summary>Writes one line per request to the console when true.</summary>
        public bool Log { get; set; }

        /// <summary>The data folder beside this assembly (its CodeBase: test runners load a shadow copy).</summary>
        public static string DefaultDataFolder
        {
            get { return Path.Combine(Path.GetDirectoryName(new Uri(typeof(ImageryServer).Assembly.CodeBase).LocalPath), "data"); }
        }

        /// <summary>Starts serving on 127.0.0.1:port (0 picks a free port) from dataFolder (null: DefaultDataFolder).</summary>
        public void Start(int port, string dataFolder)
        {
            Data = ServiceData.Load(dataFolder ?? DefaultDataFolder);
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            listener = new HttpListener();
            listener.Prefixes.Add(BaseUrl + "/");
            listener.Start();
            Task.Run(async () =>
            {
                while (listener != null && listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await listener.GetContextAsync().ConfigureAwait(false); }
                    catch (Exception) { break; }
                    var _ = Task.Run(() => Handle(context));
                }
            });
        }

        public void Stop()
        {
            var l = listener;
            listener = null;
            if (l != null) l.Close();
        }

        void Handle(HttpListenerContext context)
        {
            var x = new Exchange(context);
            try
            {
                string path = x.Path;
                if (Is(path, WfsPath)) Wfs(x);
                else if (Is(path, WmtsPath)) Wmts(x);
                else if (Is(path, WmsPath)) Wms(x);
                else if (path.StartsWith(LibraryPath, StringComparison.OrdinalIgnoreCase)) Library(x, path.Substring(LibraryPath.Length));
                else if (path.StartsWith(MosaicPath, StringComparison.OrdinalIgnoreCase)) SourcePackageRevision(x, path.Substring(MosaicPath.Length));
                else if (Is(path, CatalogRestPath + "basicProducts")) BasicProducts(x);
                else x.SendText(404, "No such resource: " + path);
            }
            catch (Exception e)
            {
                try { x.SendText(500, e.ToString()); } catch (Exception) { }
            }
            finally
            {
                if (Log) Console.WriteLine("{0} {1} -> {2}", x.Request.HttpMethod, x.Request.Url.PathAndQuery, x.Status);
                try { x.Response.Close(); } catch (Exception) { }
            }
        }

        static bool Is(string path, string resource)
        {
            return string.Equals(path.TrimEnd('/'), resource, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The account of a connect id, or null.</summary>
        Account FindAccount(string connectId)
        {
            Account account;
            return connectId != null && Data.Accounts.TryGetValue(connectId.Trim(), out account) ? account : null;
        }

        /// <summary>
        /// True when the account needs no credentials, or the request carries its user and password as
        /// Basic authorization. (Accounts without credentials ignore any Authorization header: the
        /// add-in's RestSharp clients send "Basic Og==" for an empty user.)
        /// </summary>
        static bool Authorized(Account account, HttpListenerRequest request)
        {
            if (account.User == null) return true;
            string header = request.Headers["Authorization"];
            if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase)) return false;
            string pair;
            try { pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim())); }
            catch (FormatException) { return false; }
            int colon = pair.IndexOf(':');
            return colon >= 0 && pair.Substring(0, colon) == account.User && pair.Substring(colon + 1) == account.Password;
        }
    }

    /// <summary>One request and its response.</summary>
    public class Exchange
    {
        public readonly HttpListenerRequest Request;
        public readonly HttpListenerResponse Response;
        public readonly NameValueCollection Query = new NameValueCollection(StringComparer.OrdinalIgnoreCase);
        public readonly string Path, BaseUrl;
        public int Status;
        string body;

        public Exchange(HttpListenerContext context)
        {
            Request = context.Request;
            Response = context.Response;
            Path = Uri.UnescapeDataString(Request.Url.AbsolutePath);
            BaseUrl = Request.Url.GetLeftPart(UriPartial.Authority);
            foreach (var part in Request.Url.Query.TrimStart('?').Split('&'))
            {
                if (part.Length == 0) continue;
                int eq = part.IndexOf('=');
                string name = Uri.UnescapeDataString((eq < 0 ? part : part.Substring(0, eq)).Replace('+', ' '));
                if (Query[name] == null)
                    Query[name] = eq < 0 ? "" : Uri.UnescapeDataString(part.Substring(eq + 1).Replace('+', ' '));
            }
        }

        public string Body
        {
            get
            {
                if (body == null)
                    using (var reader = new StreamReader(Request.InputStream, Encoding.UTF8))
                        body = reader.ReadToEnd();
                return body;
            }
        }

        public void Send(int status, string contentType, byte[] bytes)
        {
            Status = status;
            Response.StatusCode = status;
            Response.ContentType = contentType;
            Response.ContentLength64 = bytes.Length;
            Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        public void SendText(int status, string text)
        {
            Send(status, "text/plain", Encoding.UTF8.GetBytes(text));
        }

        public void SendXml(int status, XElement root, string contentType = "text/xml")
        {
            using (var stream = new MemoryStream())
            {
                using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true }))
                    new XDocument(root).Save(writer);
                Send(status, contentType, stream.ToArray());
            }
        }

        public void SendJson(int status, object value)
        {
            Send(status, "application/json", Encoding.UTF8.GetBytes(new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Serialize(value)));
        }

        public void Challenge()
        {
            Response.AddHeader("WWW-Authenticate", "Basic realm=\"imagery service\"");
        }
    }
}
