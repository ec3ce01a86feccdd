using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Net;
using System.Xml.Linq;
using System.Web;
using WeltaTo.ImageConnect.Layers;
using WeltaTo.OGCUtility;
using WeltaTo.ImageConnect.ViewModel;

namespace WeltaTo.ImageConnect.Services
{
    public class GeoServerService : IGeoServerService
    {
        public const string WfsVersion = "2.0.0";

        static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);


        public WfsService WfsGeoServerService { get; set; }

        public WfsLayer InclusionAreaWfsLayer { get; set; }

        public ArcGisWfsLayer InclusionAreaArcLayer { get; set; }

        public async Task LoadInclusionAreaLayer(string getCapabilitiesUrl, string featureTypeNamespace,
            string featureTypeName, string connectId,
            NetworkCredential credential,  CancellationToken token)
        {
            var url = OgcUtility.UriSetQueryParameter(getCapabilitiesUrl, new[] { "Service", "Version", "Request", "ConnectId" }, new[] { "WFS", WfsVersion, "GetCapabilities", connectId });
            WfsGeoServerService = new WfsService();
            await WfsGeoServerService.GetCapabilitiesTask(url, credential,  token).ConfigureAwait(false);
            try
            {
                InclusionAreaWfsLayer = new WfsLayer(WfsGeoServerService.Capabilities, credential,
                    featureTypeNamespace, featureTypeName, ConnectionSettingsViewModel.ServiceSuffixWFS);
                logger.Info("Inclusion area layer included in Capabilities document");
            }
            catch (Exception ex)
            {
                // Don't worry.  This is non-fatal
                logger.Info("Exception getting inclusion area layer:  " + ex.Message);
                logger.Info("It is not an error if inclusion area is not advertised -- for some users this layer is not enabled");

                // Don't fetch the layer for an unadvertised layer.  There's no hope!
                return;
            }
            
            await InclusionAreaWfsLayer.DescribeFeatureTypeTask(token).ConfigureAwait(false);
        }

        /// <summary>
        /// Performs a Wfs Transaction on the Inclusion Area Wfs Layer and returns the response.
        /// </summary>
        /// <param name="transactions">Contains the WFS requests that define the Transaction.
        /// The WFS requests may be XElements created by Insert, Update, Delete, etc. used for
        /// client side editing.  
        /// </param>
        /// <param name="token">The token.</param>
        /// <returns></returns>
        public async Task<object> ExecuteTransaction(
            IEnumerable<XElement> transactions,
            CancellationToken token)
        {
            return await InclusionAreaWfsLayer.ExecuteTransaction(transactions, token).ConfigureAwait(false);
        }
    }
}
