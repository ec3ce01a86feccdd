/*
 * Drives OgcWeb.ExecuteOgcRequest, and a WfsLayer built from its result, against an ImageryServer
 * that the constructor starts and Dispose stops. Each test builds a GetCapabilities URL with
 * Capabilities and checks the type the answer is parsed into. A valid connect id gives
 * WfsCapabilities, with its feature types, CRS and GetFeature address. An unknown one gives an
 * ExceptionReport, with its locator and text. The last test serves one HTML page from its own
 * HttpListener and expects an OgcWebException that carries the response's media type.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using ESRI.ArcGIS.Geodatabase;
using ImageryServices;
using WeltaTo.OGCUtility;
using WeltaTo.OGCUtility.OGC;
using Xunit;

namespace ImageConnect.Tests.Library
{
    // OgcWeb.ExecuteOgcRequest against the imagery-service stand-in, and one HTML answer from a one-off listener.
    public class OgcWebTests : System.IDisposable
    {
        /// <summary>
        /// Connect id the server answers with a capabilities document; the id "unknown" in the
        /// third test gets an exception report instead.
        /// </summary>
        const string Government = "5e8c1a2b-7d4f-4c9e-b3a1-0f2e6d9c8b71";
        /// <summary>
        /// xunit creates a new class instance for each test, so each test starts and stops its own
        /// server.
        /// </summary>
        readonly ImageryServer server = new ImageryServer();

        // The data folder is passed: xunit runs a shadow copy of the stand-in, which has no data folder beside it.
        public OgcWebTests() { server.Start(0, null); }
        public void Dispose() { server.Stop(); }

        /// <summary>
        /// Builds a WFS 2.0.0 GetCapabilities URL for the given connect id; for example, "unknown"
        /// yields BaseUrl + WfsPath +
        /// "?ConnectId=unknown&amp;REQUEST=GetCapabilities&amp;SERVICE=WFS&amp;VERSION=2.0.0".
        /// </summary>
        string Capabilities(string connectId)
        {
            return server.BaseUrl + ImageryServer.WfsPath + "?ConnectId=" + connectId + "&REQUEST=GetCapabilities&SERVICE=WFS&VERSION=2.0.0";
        }

        [Fact]
        public async Task WfsCapabilitiesMapToFeatureTypesCrsAndGetFeatureHref()
        {
            // The runtime type of the result depends on the answer, so this cast fails the test if
            // anything other than capabilities came back.
            var caps = (WfsCapabilities)await OgcWeb.ExecuteOgcRequest(Capabilities(Government),
                new NetworkCredential("gov.analyst", "Gov-Pass-2019"), CancellationToken.None);

            // Feature type names keep their namespace prefixes and are compared in document order.
            Assert.Equal(new[] { "WeltaTo:FinishedFeature", "WeltaTo:RPMChangePolygons", "dg:InclusionArea" },
                caps.FeatureTypeList.FeatureTypes.Select(f => f.Name));
            // Lookup accepts the bare local name and resolves it to the prefixed dg:InclusionArea
            // entry.
            Assert.Equal("urn:ogc:def:crs:EPSG::4326", caps.FeatureTypeList.Lookup("InclusionArea").DefaultCRS);
            // Both spellings must return the very same object, not two equal copies.
            Assert.Same(caps.FeatureTypeList.Lookup("InclusionArea"), caps.FeatureTypeList.Lookup("dg:InclusionArea"));
            // The GetFeature GET href keeps the ConnectId parameter but none of the
            // GetCapabilities parameters.
            Assert.Equal(server.BaseUrl + ImageryServer.WfsPath + "?ConnectId=" + Government,
                caps.OperationsMetadata.Single(o => o.Name == "GetFeature").DCP[0].HTTP.Get.href);
        }

        [Fact]
        public async Task WfsLayerFieldsFollowTheSchemaTakeXmlValuesAndErrorAnswersThrow()
        {
            var credential = new NetworkCredential("gov.analyst", "Gov-Pass-2019");
            var caps = (WfsCapabilities)await OgcWeb.ExecuteOgcRequest(Capabilities(Government), credential, CancellationToken.None);
            // DescribeFeatureTypeTask fills FeatureTypeSchema, and the next step edits that schema
            // before any fields are derived from it.
            var layer = new WfsLayer(caps, credential, Namespaces.Dg, "InclusionArea", null);
            await layer.DescribeFeatureTypeTask(CancellationToken.None);
            // An element without a type (a reference) comes before the boolean and the double.
            layer.FeatureTypeSchema.Descendants(Namespaces.XsdNs + "sequence").Single().AddFirst(new XElement(Namespaces.XsdNs + "element", new XAttribute("ref", "gml:metaDataProperty")),
                new XElement(Namespaces.XsdNs + "element", new XAttribute("name", "active"), new XAttribute("type", "xsd:boolean")),
                new XElement(Namespaces.XsdNs + "element", new XAttribute("name", "cover"), new XAttribute("type", "xsd:double")));
            // Fields are derived only after the edit, so they include active and cover next to the
            // schema's own name field.
            layer.FeatureClassFieldsFromDescription();
            // An in-memory feature class built from these fields lets SetFeatureValues write real
            // values that get_Value can read back.
            var featureClass = WeltaTo.ArcGisUtility.Utility.CreateInMemoryWorkspace("wfs").CreateFeatureClass("Areas", layer.Fields, null, null, esriFeatureType.esriFTSimple, "geometry", null);
            var feature = featureClass.CreateFeature();
            // Under German culture a culture-sensitive parse would not read "0.25" as a quarter,
            // so the check shows that the parse ignores the current culture.
            OgcUtilityTests.UnderGermanCulture(() => WfsLayer.SetFeatureValues(feature,
                XElement.Parse("<dg:InclusionArea xmlns:dg='http://www.weltato.com'><dg:active>true</dg:active><dg:cover>0.25</dg:cover><dg:name>Park</dg:name></dg:InclusionArea>")));
            // The boolean is read back as the short 1, the double as 0.25 and the string
            // unchanged, each matched to its field by element local name.
            Assert.Equal(new object[] { (short)1, 0.25, "Park" }, new[] { "active", "cover", "name" }.Select(f => feature.get_Value(featureClass.FindField(f))));

            // Without credentials the server answers 401 with an exception report: no empty result.
            var anonymous = new WfsLayer(caps, null, Namespaces.Dg, "InclusionArea", null);
            // DownloadToFeatureClass only has to throw some exception, while GetFeatures must
            // throw the specific OgcWebException.
            await Assert.ThrowsAnyAsync<System.Exception>(() => anonymous.DownloadToFeatureClass(featureClass, null));
            await Assert.ThrowsAsync<OgcWebException>(() => anonymous.GetFeatures(null, null, CancellationToken.None));
        }

        [Fact]
        public async Task ExceptionReportMapsToCodeLocatorAndText()
        {
            // With an unknown id and no credentials, ExecuteOgcRequest returns the exception
            // report as a result instead of throwing.
            var report = (ExceptionReport)await OgcWeb.ExecuteOgcRequest(Capabilities("unknown"), null, CancellationToken.None);

            Assert.Equal("ConnectId", report.Exceptions.Single().Locator);
            // The expected message is the exception code, a colon, the exception text and
            // Environment.NewLine.
            Assert.Equal("InvalidParameterValue:  Unknown or missing connect id" + System.Environment.NewLine, report.GenerateExceptionMessage());
        }

        [Fact]
        public async Task HtmlAnswerThrowsOgcWebException()
        {
            // A TcpListener on port 0 lets the system pick a free port; it is stopped at once so
            // HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            // Answers exactly one request and then ends; the prefix needs its trailing slash for
            // HttpListener to accept it.
            var serve = listener.GetContextAsync().ContinueWith(t =>
            {
                // Not well-formed XML: without the HTML check the answer would fail as a plain Exception.
                var bytes = Encoding.UTF8.GetBytes("<html><body>Sign in<br></body></html>");
                t.Result.Response.ContentType = "text/html; charset=utf-8";
                t.Result.Response.OutputStream.Write(bytes, 0, bytes.Length);
                t.Result.Response.Close();
            });
            try
            {
                // The exception keeps the WebResponse, whose ContentType has its charset parameter
                // split off, leaving the MediaType text/html.
                var e = await Assert.ThrowsAsync<OgcWebException>(() => OgcWeb.ExecuteOgcRequest(url, null, CancellationToken.None));
                Assert.Equal("text/html", e.WebResponse.ContentType.MediaType);
            }
            finally
            {
                // The listener is closed whether or not the assertions passed.
                listener.Close();
            }
        }
    }
}
