/*
 * Answers every request on a free loopback port with the same HTML sign-in page until it is
 * disposed. The constructor picks a port, starts an HttpListener on it and loops on a background
 * task, answering one context at a time. Dispose closes the listener, which ends the loop.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace ImageConnect.Tests.Login
{
    // A server on 127.0.0.1 that answers every request with an HTML page (as a proxy's or portal's login page does).
    sealed class HtmlServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();

        public string BaseUrl { get; }

        public HtmlServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            // BaseUrl has no trailing slash; the listener prefix adds one, as HttpListener
            // requires.
            BaseUrl = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add(BaseUrl + "/");
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    var context = await listener.GetContextAsync();
                    var page = Encoding.UTF8.GetBytes("<html><body><h1>Sign in</h1></body></html>");
                    context.Response.ContentType = "text/html; charset=utf-8";
                    context.Response.OutputStream.Write(page, 0, page.Length);
                    context.Response.Close();
                }
            });
        }

        public void Dispose() { listener.Close(); }
    }
}
