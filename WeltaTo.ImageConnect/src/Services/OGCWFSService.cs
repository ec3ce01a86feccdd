using WeltaTo.ImageConnect.Models;
using WeltaTo.OGCUtility;
using WeltaTo.OGCUtility.OGC;
using Envelope = WeltaTo.OGCUtility.OGC.Envelope;
using ESRI.ArcGIS.Geometry;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace WeltaTo.ImageConnect.Services
{
    public class OGCWFSService : OGCService, IOGCWFSService
    {
        // Be sure any logging is done with e.g. logger.Error("message"), not Console.WriteLine
        private static readonly ILog logger = AddInLogging.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public string GetFeatureAddress { get; set; }

        // The name to use in GetFeature for the catalog feature properties to gather.
        private readonly string FEATURE_TYPE = "WeltaTo:FinishedFeature";

        // The name to use in GetFeature for the RPM feature properties to gather.
        private readonly string FEATURE_TYPE_RPM = "WeltaTo:RPMChangePolygons";

        // How do we know what the SRS will be for the WFS request?  Well, there is a "Default WFS CRS" specified in the
        // GetCapabilities response:
        //
        //  <FeatureType>
        //    <Name>WeltaTo:FinishedFeature</Name>
        //    <Title>Finished Feature</Title>
        //    <DefaultCRS>urn:x-ogc:def:crs:EPSG:6.0:3857</DefaultCRS>
        //
        // However, I've found that WeltaTo currently is not honoring the "Default WFS CRS" field in the response.
        // I.e. the defaultCrs is specified as having an epsg of 3857, but a get feature requested with different SRS
        // will still return features using the EPSG 3857 SRS.  The get feature request seems to honor an SRS specified
        // within the query params, e.g. "&Query.SrsName=urn:x-ogc:def:crs:EPSG:4326", so that's what we use.
        private readonly string defaultSrs = "urn:x-ogc:def:crs:EPSG:4326";


        public OGCWFSService()
        {
            ServiceType = ServiceType.WFS;
            Version = "2.0.0";
        }

        // Attempt to get RPM Polygons specified by the bounding box.
        public async Task<IEnumerable<RPMFeature>> FetchRPMPolygonsAsync(string featureProfile, int? maxFeatures, IEnvelope bbox, int? width, int? height, bool? cuttobbox, CancellationToken token)
        {
            if (!isConnected)
            {
                throw new Exception("Cannot fetch RPM features.  Must be connected to before performing fetch catalog items.");
            }

            // See:  http://schemas.opengis.net/wfs/2.0.0/examples/GetFeature/
            // and:  http://schemas.opengis.net/wfs/2.0.0/examples/GetFeature/WFS-getFeature.xml

            GetFeature getFeature = new GetFeature();
            if (maxFeatures != null)
                getFeature.MaxFeatures = (int)maxFeatures;

            getFeature.Query = new Query();
            getFeature.Query.TypeNames = FEATURE_TYPE_RPM;
            getFeature.Query.SrsName = defaultSrs;
            if (bbox != null)
            {
                getFeature.Query.Filter =
                    new Filter
                    {
                        FilterClause = new Intersects
                        {
                            ValueReference = "Shape",
                            Envelope = new Envelope(bbox.XMin, bbox.XMax, bbox.YMin, bbox.YMax) { SrsName = defaultSrs }
                        }
                    };
            }
            var getFeatureUri = new Uri(GetFeatureAddress);
            string baseRpmUri = OGCService.SubstituteWfsUriPath(getFeatureUri);
            var queryText = getFeatureUri.Query;
            if (queryText.StartsWith("?"))
                queryText = queryText.Substring(1);

            // Add ConnectId to the query string if not already included, which it would be when
            // GetFeatureAddress already contains the ConnectId.
            var queryParams = queryText.Split('&').ToList();
            if (!queryParams.Any(p => p.StartsWith("ConnectId=", true, null)))
            {
                queryParams.Add("ConnectId=" + connectId);
            }

            // Add featureProfile to the query string if not already included, which it would be when
            // GetFeatureAddress already contains the featureProfile.
            if (!queryParams.Any(p => p.StartsWith("featureProfile=", true, null)))
            {
                queryParams.Add("featureProfile=" + featureProfile);
            }

            var rpmGetFeatureUri = baseRpmUri + "?" + string.Join("&", queryParams);

            var loggedParams = queryParams.Select(p => p.StartsWith("ConnectId=", true, null) ? "ConnectId=***" : p);
            logger.Info("RPM polygon GetFeature URI:  " + baseRpmUri + "?" + string.Join("&", loggedParams));

            var requestStr = Serializer.Serialize(getFeature);
            using (var result = await OgcWeb.ExecuteHttpPostRequestAsync(rpmGetFeatureUri, requestStr, Credential, token).ConfigureAwait(false))
            {
                try
                {
                    var doc = XDocument.Load(result.MemoryStream);

                    return RPMFeature.ParseWfsResult(doc);
                }
                catch (Exception e)
                {
                    throw new OgcWebException($"Exception calling {nameof(GetFeature)}:  {getFeatureUri}", result, e);
                }
            }
        }

        // Attempt to get catalog items specified by the bounding box
        public async Task<IEnumerable<CatalogFeature>> FetchCatalogItemsAsync(string featureProfile, bool? showRasterReturned, int? maxFeatures, IEnvelope bbox, int? width, int? height, Guid? mosaicIdentifier, bool? cuttobbox, CancellationToken token)
        {
            if (!isConnected)
            {
                throw new Exception("Cannot fetch catalog features.  Must be connected to before performing fetch catalog items.");
            }

            // See:  http://schemas.opengis.net/wfs/2.0.0/examples/GetFeature/
            // and:  http://schemas.opengis.net/wfs/2.0.0/examples/GetFeature/WFS-getFeature.xml

            GetFeature getFeature = new GetFeature();
            if (maxFeatures != null)
                getFeature.MaxFeatures = (int)maxFeatures;

            getFeature.Query = new Query();
            getFeature.Query.TypeNames = FEATURE_TYPE;
            getFeature.Query.SrsName = defaultSrs;
            if (bbox != null)
            {
                getFeature.Query.Filter =
                    new Filter
                    {
                        FilterClause = new Intersects
                        {
                            ValueReference = "geometry",
                            Envelope = new Envelope(bbox.XMin, bbox.XMax, bbox.YMin, bbox.YMax) { SrsName = defaultSrs }
                        }
                    };
            }
            var getFeatureUri = new Uri(GetFeatureAddress);
            string baseCatalogFeatureUri = OGCService.SubstituteWfsUriPath(getFeatureUri);
            var queryText = getFeatureUri.Query;
            if (queryText.StartsWith("?"))
                queryText = queryText.Substring(1);

            // Add ConnectId to the query string if not already included, which it would be when
            // GetFeatureAddress already contains the ConnectId.
            var queryParams = queryText.Split('&').ToList();
            if (!queryParams.Any(p => p.StartsWith("ConnectId=", true, null)))
            {
                queryParams.Add("ConnectId=" + connectId);
            }

            // Add featureProfile to the query string if not already included, which it would be when
            // GetFeatureAddress already contains the featureProfile.
            if (!queryParams.Any(p => p.StartsWith("featureProfile=", true, null)))
            {
                queryParams.Add("featureProfile=" + featureProfile);
            }            

            if (mosaicIdentifier.HasValue && !queryParams.Any(p => p.StartsWith("mosaicIdentifier=", true, null)))
            {
                queryParams.Add($"mosaicIdentifier={mosaicIdentifier.ToString()}");
            }

            if (showRasterReturned.HasValue && !queryParams.Any(p => p.StartsWith("showTheRasterReturned=", true, null)))
            {
                queryParams.Add($"showTheRasterReturned={showRasterReturned.ToString().ToLower()}");
            }

            if (width.HasValue && !queryParams.Any(p => p.StartsWith("width=", true, null)))
            {
                queryParams.Add($"width={width}");
            }

            if (height.HasValue && !queryParams.Any(p => p.StartsWith("height=", true, null)))
            {
                queryParams.Add($"height={height}");
            }

            var catalogGetFeatureUri = baseCatalogFeatureUri + "?" + string.Join("&", queryParams);

            var loggedParams = queryParams.Select(p => p.StartsWith("ConnectId=", true, null) ? "ConnectId=***" : p);
            logger.Info("Catalog item GetFeature URI:  " + baseCatalogFeatureUri + "?" + string.Join("&", loggedParams));

            var requestStr = Serializer.Serialize(getFeature);
            using (var result = await OgcWeb.ExecuteHttpPostRequestAsync(catalogGetFeatureUri, requestStr, Credential, token).ConfigureAwait(false))
            {
                try
                {
                    var doc = XDocument.Load(result.MemoryStream);

                    return CatalogFeature.ParseWfsResult(doc);
                }
                catch (Exception e)
                {
                    throw new OgcWebException($"Exception calling {nameof(GetFeature)}:  {getFeatureUri}", result, e);
                }
            }
        }

        protected override void OnGetCapabilitiesDone(Capabilities dataOGCCapabilities)
        {
            WfsCapabilities wfsCap = dataOGCCapabilities as WfsCapabilities;
            if (wfsCap == null)
            {
                throw new Exception($"Internal error.  Expected WFS Capabilities document.");
            }

            // This is a WFS implementation--lets see if there is a 'WeltaTo:RPMChangePolygons' feature type.
            // If there is this means we are hooked up to an RPM WFS service implementation.
            FeatureType govFt = wfsCap.FeatureTypeList.FeatureTypes.FirstOrDefault(ft => ft.Name == FEATURE_TYPE_RPM);
            if (govFt != null)
            {
                ViewModel.ConnectionSettingsViewModel.IsGovernmentAccount = true;
            }

            SetDefaultSRID(wfsCap);

            SetGetFeatureAddress(wfsCap);
        }

        private void SetDefaultSRID(WfsCapabilities wfsCap)
        {
            // Set the default SRID by finding the default SRID from the feature type WeltaTo:FinishedFeature

            var singleFt = wfsCap.FeatureTypeList.FeatureTypes.FirstOrDefault(ft => ft.Name == FEATURE_TYPE);
            bool found = false;
            if (singleFt != null)
            {
                if (!string.IsNullOrEmpty(singleFt.DefaultCRS))
                {
                    int EPSG = 0;
                    found = URN.ExtractEpsg(singleFt.DefaultCRS, ref EPSG);
                    SRIDdefault = EPSG;
                }
            }

            if (!found)
            {
                logger.Warn($"Could not set default SRID from {FEATURE_TYPE} in WFS ExecuteRequest.  Falling back on default 4326.");
                SRIDdefault = WGS84Constants.WKID;
            }
            else
            {
                logger.Info($"Set default SRID from {FEATURE_TYPE} = {SRIDdefault}");
            }
        }

        private void SetGetFeatureAddress(WfsCapabilities wfsCap)
        {
            Operation getFeatureOper = wfsCap.OperationsMetadata.Where(om => om.Name == "GetFeature").FirstOrDefault();
            if (getFeatureOper != null)
            {
                GetFeatureAddress = getFeatureOper.DCP.Select(dcp => (dcp.HTTP.Get.href)).FirstOrDefault();
            }
            if (string.IsNullOrEmpty(GetFeatureAddress))
            {
                throw new Exception($"WFS ExecuteRequest has no GetFeature operation.");
            }
        }

        // mosaicIdentifier will be empty to get the default Mosaic
        private Uri CreateSourceWFSAddress(string featureProfile, bool? showRasterReturned = null, Guid mosaicIdentifier = new Guid(), bool? cuttobbox = null)
        {
            NameValueCollection addedParams = new NameValueCollection
            {
                { "featureProfile", featureProfile }
            };
            if (showRasterReturned != null)
                addedParams.Add("showTheRasterReturned", showRasterReturned.ToString().ToLower());
            if (mosaicIdentifier != Guid.Empty)
                addedParams.Add("mosaicIdentifier", mosaicIdentifier.ToString());
            if (cuttobbox != null)
                addedParams.Add("cuttobbox", cuttobbox.ToString());
            
            return TackQueryParamsOntoBaseAddress(GetFeatureAddress, addedParams);
        }

        protected Uri TackQueryParamsOntoBaseAddress(string baseAddress, NameValueCollection addedQueryParams)
        {
            UriBuilder uriBuilder = new UriBuilder(baseAddress.TrimEnd('&'));
            var queryParms = System.Web.HttpUtility.ParseQueryString(uriBuilder.Query);
            queryParms.Add(addedQueryParams);
            uriBuilder.Query = BuildQueryString(queryParms);
            return uriBuilder.Uri;
        }

        protected string BuildQueryString(NameValueCollection queryParams)
        {
            var pairs = new List<string>();
            foreach (string key in queryParams)
            {
                pairs.Add(key + "=" + queryParams[key]);
            }
            return string.Join("&", pairs.ToArray());
        }
    }
}
