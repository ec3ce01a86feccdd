/*
 * Opens the WFS, WMTS and inclusion-area connections concurrently against the shared AddInSession
 * server, then checks what each service records. The government connect id with a credential sets
 * the static IsGovernmentAccount flag, the Visnav permission and the inclusion-area layer. The
 * commercial id without a credential leaves all three off. The second theory gives each connection
 * either an unknown connect id or, through HtmlServer, an HTML page, and checks the error messages
 * that result.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using ImageConnect.Tests.AddIn;
using WeltaTo.ImageConnect.Services;
using WeltaTo.ImageConnect.ViewModel;
using Xunit;

namespace ImageConnect.Tests.Login
{
    // J1 / issue 5: the three connections ConnectionSettingsViewModel.LogIn opens (P1 WFS, P2 WMTS, P3+P4 inclusion
    // areas), against the imagery service stand-in, and what each account is then allowed.
    public class ConnectServicesTests
    {
        /// <summary>
        /// Builds both endpoint URLs from the base and starts all three connections before awaiting
        /// any; Task.WhenAll completes only after every task ends and then rethrows the first
        /// failure.
        /// </summary>
        static Task ConnectAll(string baseUrl, string connectId, NetworkCredential credential,
            OGCWFSService wfs, OGCWMTSService wmts, GeoServerService geoServer)
        {
            string wfsUrl = baseUrl + "/catalogservice/wfsaccess", wmtsUrl = baseUrl + "/earthservice/wmtsaccess";
            return Task.WhenAll(wfs.ConnectAsync(wfsUrl, connectId, credential), wmts.ConnectAsync(wmtsUrl, connectId, credential),
                geoServer.LoadInclusionAreaLayer(wfsUrl, "http://www.weltato.com", "InclusionArea", connectId, credential, CancellationToken.None));
        }

        [Theory]
        [InlineData(AddInSession.GovernmentConnectId, "gov.analyst", "Gov-Pass-2019", true)]
        [InlineData(AddInSession.CommercialConnectId, null, null, false)]
        public async Task EachAccountSeesItsRpmVisnavAndInclusionAreas(string connectId, string user, string password, bool government)
        {
            // IsGovernmentAccount is static and shared, so it is reset here; otherwise an earlier
            // government run would leave it true for the commercial case.
            ConnectionSettingsViewModel.IsGovernmentAccount = false;   // as the Commercial radio button leaves it
            OGCWFSService wfs = new OGCWFSService(); OGCWMTSService wmts = new OGCWMTSService(); GeoServerService geoServer = new GeoServerService();

            // A null user gives no credential at all rather than an empty one.
            await ConnectAll(AddInSession.Server.BaseUrl, connectId, user == null ? null : new NetworkCredential(user, password), wfs, wmts, geoServer);

            Assert.Equal(government, ConnectionSettingsViewModel.IsGovernmentAccount);
            Assert.Equal(government, wmts.AllowedVisnavLayer);
            Assert.Equal(government, geoServer.InclusionAreaWfsLayer != null);
            // Both accounts get EPSG 4326 as the WFS default SRID.
            Assert.Equal(4326, wfs.SRIDdefault);
            Assert.StartsWith(AddInSession.Server.BaseUrl + "/", wfs.GetFeatureAddress);
            // The spatial attribute name exists only once DescribeFeatureType has been read, so it
            // is checked only when the layer was loaded.
            if (government)
                Assert.NotNull(geoServer.InclusionAreaWfsLayer.SpatialAttributeName);   // P4 DescribeFeatureType read
        }

        // An unknown connect id (the server's ows:ExceptionReport) and an HTML answer fail all three connections.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task AnUnknownConnectIdOrAnHtmlAnswerFailsEveryConnection(bool html)
        {
            // The HTML server starts in both cases but is used only when html is true; the using
            // block closes its listener either way.
            using (var htmlServer = new HtmlServer())
            {
                string baseUrl = html ? htmlServer.BaseUrl : AddInSession.Server.BaseUrl;
                // The HTML case uses a valid commercial id so that only the HTML page causes the
                // failure; otherwise a fresh GUID serves as an unknown id.
                string connectId = html ? AddInSession.CommercialConnectId : Guid.NewGuid().ToString();
                var wfs = new OGCWFSService(); var wmts = new OGCWMTSService(); var geoServer = new GeoServerService();
                string wfsUrl = baseUrl + "/catalogservice/wfsaccess";

                var wfsError = await Assert.ThrowsAnyAsync<Exception>(() => wfs.ConnectAsync(wfsUrl, connectId, null));
                var wmtsError = await Assert.ThrowsAnyAsync<Exception>(() => wmts.ConnectAsync(baseUrl + "/earthservice/wmtsaccess", connectId, null));
                var gsError = await Assert.ThrowsAnyAsync<Exception>(() => geoServer.LoadInclusionAreaLayer(wfsUrl, "http://www.weltato.com", "InclusionArea", connectId, null, CancellationToken.None));

                // WFS and WMTS wrap the cause in a fixed message, and the cause itself is the
                // inner exception.
                Assert.Equal("Could not connect to OGC WFS service.", wfsError.Message);
                Assert.Equal("Could not connect to OGC WMTS service.", wmtsError.Message);
                Assert.Contains(html ? "Result is HTML" : "Unknown or missing connect id", wfsError.InnerException.Message);
                // GeoServerService reports the cause in its own message, and treats an exception
                // report as "not a Capabilities document".
                Assert.Contains(html ? "Result is HTML" : "was not a Capabilities document", gsError.Message);
            }
        }
    }
}
