using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using WeltaTo.ImageConnect.ViewModel;
using WeltaTo.OGCUtility;
using WeltaTo.OGCUtility.OGC;
using log4net;
using System.Collections.Concurrent;
using System.Reflection;

namespace WeltaTo.ImageConnect.Services
{
    /// <summary>
    /// This class is the base class for the OGC services.
    /// It connects to a service by requesting its GetCapabilities document.
    /// </summary>
    public abstract class OGCService : IConnectableService
    {
        private static readonly ILog logger = AddInLogging.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected string serviceEndpoint;
        protected string connectId;

        protected abstract void OnGetCapabilitiesDone(Capabilities dataOGCCapabilities);

        protected bool isConnected;
        public string Version { get; set; }

        protected ServiceType ServiceType { get; set; }

        internal NetworkCredential Credential { get; private set; }
        public int SRIDdefault { get; set; }

        /// <summary>
        /// Opens a WMS or WFS get capabilties document
        /// </summary>
        /// <param name="serviceEndpoint">The base resource URI</param>
        /// <param name="connectId">The connect id</param>
        /// <param name="credential">The credential</param>
        public async Task ConnectAsync(string serviceEndpoint, string connectId, NetworkCredential credential)
        {
            logger.Info("ConnectAsync " + serviceEndpoint);
            this.isConnected = false;
            this.serviceEndpoint = serviceEndpoint;
            this.connectId = connectId;
            this.Credential = credential;

            // Turn off Expect: 100-Continue header, because IIS 5/6 (i.e. Server 2003/XP)
            // return 417 Expectation Failed in response, and if our overall client timeout is short
            // the subsequent delay would trigger a premature timeout, truncating the response.
            //
            ServicePointManager.Expect100Continue = false;

            var uri = string.Format(
                "{0}?ConnectId={1}&REQUEST=GetCapabilities&SERVICE={2}&VERSION={3}",
                serviceEndpoint, connectId, ServiceType, this.Version);
            logger.Info("Uri = " + uri);

            var cancelSource = new CancellationTokenSource();

            try
            {
                object result = await OgcWeb.ExecuteOgcRequest(uri, credential, cancelSource.Token).ConfigureAwait(false);

                if (result is ExceptionReport)
                {
                    logger.Error("ExceptionReport returned from GetCapabilities");
                    var exceptionReport = (ExceptionReport) result;
                    string exMsg = exceptionReport.GenerateExceptionMessage();
                    logger.Error(exMsg);
                    string msg = @"Exception while calling " + ServiceType + " GetCapabilities:" + Environment.NewLine +
                                 Environment.NewLine + exMsg;
                    throw new Exception(msg);
                }

                if (result is Capabilities)
                {
                    this.isConnected = true;
                    OnGetCapabilitiesDone(result as Capabilities);
                }
                else
                {
                    throw new Exception("Unrecognized result from WFS GetCapabilities");
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not connect to OGC " + ServiceType + " service.", ex);
            }
        }

        public static string SubstituteWfsUriPath(Uri uri)
        {
            var path = ConnectionSettingsViewModel.ServiceSuffixWFS;
            if (!path.StartsWith("/")) path = "/" + path;
            return uri.Scheme + Uri.SchemeDelimiter + uri.Authority + path;
        }
    }
}
