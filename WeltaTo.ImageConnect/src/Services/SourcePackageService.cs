/*
 * Fetches the revision number of a mosaic project's source package over HTTP and returns it as a
 * SourcePackageVersion. FetchSourcePackageVersion builds the request URL from the configured
 * endpoint base, the project id and the connect id. It awaits the HTTP call and reads the body
 * only when its media type is JSON. The version comes from parsing the message field as an
 * integer. A response that is not JSON, or JSON that cannot be read into the result, raises
 * OgcWebException.
 */
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using WeltaTo.ArcGisUtility;
using WeltaTo.ImageConnect.ViewModel;
using WeltaTo.OGCUtility;
using log4net;

namespace WeltaTo.ImageConnect.Services
{
    /// <summary>
    /// Result of a version request: Success and Message copy the JSON fields of the same names, and
    /// Version stays null unless Message parses as an integer.
    /// </summary>
    public class SourcePackageVersion
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public int? Version { get; set; }
    }

    public class SourcePackageService : ISourcePackageService
    {
        private static readonly ILog logger = AddInLogging.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        //
        // GetSourcePackageVersion JSON returned when unauthorized is displayed is:
        //
        // {
        //      "success": false,
        //      "mosaicId": "00000000-0000-0000-0000-000000000000",
        //      "version": null,
        //      "message": "Unauthenticated access is not permitted."
        // }
        //
        // Also call can return 404 if the Mosaic projaect id is not valid
        //
        // On success:
        //
        // {
        //      "success": true,
        //      "mosaicId": "2cb971f9-25e0-45bb-ba11-2d76f1b3470a",
        //      "version": 1,
        //      "message": "1"
        // }
        //
        public async Task<SourcePackageVersion> FetchSourcePackageVersion(
            string connectId, 
            System.Guid mosaicProjectId, 
            NetworkCredential credential, 
            CancellationToken token)
        {
            logger.Info("Entering FetchSourcePackageVersion");
            // The "D" format writes the GUID as 32 hex digits in hyphen-separated groups, the same
            // shape as the mosaicId values in the samples above.
            string url = string.Format("{0}/myWeltaTo/mosaicsadv/mosaic/{1}/revision?connectId={2}",
                ConnectionSettingsViewModel.ServiceEndpointBase, mosaicProjectId.ToString("D"), connectId);

            logger.Info("Url = " + url);

            // ConfigureAwait(false) lets the rest of this method run without returning to the
            // caller's synchronization context.
            var ogcWebResponse = await OgcWeb.ExecuteHttpRequestAsync(url, null, credential, token)
                .ConfigureAwait(false);

            if (ogcWebResponse.ContentType != null
                && ogcWebResponse.ContentType.MediaType == "application/json")
            {
                using (var sr = new System.IO.StreamReader(ogcWebResponse.MemoryStream))
                {
                    var responseString = sr.ReadToEnd();

                    try
                    {
                        dynamic j = System.Web.Helpers.Json.Decode(responseString);

                        var r = new SourcePackageVersion();
                        // A conversion that fails here, such as a success value that cannot become
                        // a bool, throws and is reported by the catch below as unrecognized JSON.
                        r.Success = j.success;
                        r.Message = j.message;

                        int version;
                        // Version is read from message, not from the version field: the success
                        // sample's message "1" gives Version 1, while the unauthorized sample's
                        // text fails to parse and leaves Version null.
                        if (int.TryParse(r.Message, out version))
                        {
                            r.Version = version;
                        }
   
                        logger.Info("Source package version = " + version);
                        return r;
                    }
                    catch (System.Exception ex)
                    {
                        logger.Error(ex.Message);
                        throw new OgcWebException("Source package version request returned unrecognized JSON", ogcWebResponse);
                    }
                }
            }

            // Reached when the response has no content type or a media type other than JSON; the
            // response is attached to the exception.
            throw new OgcWebException("Source package version request did not return JSON", ogcWebResponse);
        }
    }
}
