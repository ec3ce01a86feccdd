/*
 * Fetches one 256×256 elevation tile from a WMS service and returns it as a DemTile. Request turns
 * tile coordinates into a Web Mercator bounding box, builds a GetMap URL under the configured
 * endpoint and sends it with an optional Basic authorization header. A non-OK status or a content
 * type other than image/bil marks the result as an error, and any service exception text is copied
 * into its message. Otherwise exactly 131072 bytes are read, each byte pair is reversed, and the
 * pairs become 16-bit samples. The constructor's values sit in settable properties that Request
 * reads on every call.
 */
namespace WeltaTo.ImageConnect.WmsDem
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Xml.Linq;

    using Microsoft.MapPoint;

    /// <summary>
    /// Request a tile from the WMS DEM service.
    /// </summary>
    public class WmsDemRequest
    {
        /// <summary>
        /// WMS service OGC namespace.
        /// </summary>
        public static XNamespace ogcNs = "http://www.opengis.net/ogc";

        /// <summary>
        /// Web mercator projection definition (WKT v1).
        /// </summary>
        private const string webMercatorWkt =
            @"PROJCS['WGS_1984_Web_Mercator_Auxiliary_Sphere',GEOGCS['GCS_WGS_1984',DATUM['D_WGS_1984',SPHEROID['WGS_1984',6378137.0,298.257223563]],PRIMEM['Greenwich',0.0],UNIT['Degree',0.0174532925199433]],PROJECTION['Mercator_Auxiliary_Sphere'],PARAMETER['False_Easting',0.0],PARAMETER['False_Northing',0.0],PARAMETER['Central_Meridian',0.0],PARAMETER['Standard_Parallel_1',0.0],PARAMETER['Auxiliary_Sphere_Type',0.0],UNIT['Meter',1.0]]";

        /// <summary>
        /// Initializes a new instance of the <see cref="WmsDemRequest"/> class.
        /// </summary>
        /// <param name="username">
        /// The username.
        /// </param>
        /// <param name="password">
        /// The password.
        /// </param>
        /// <param name="connectId">
        /// The connect id.
        /// </param>
        /// <param name="endpoint">
        /// The endpoint.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// </exception>
        public WmsDemRequest(string username, string password, string connectId, string endpoint)
        {
            // Only the connect id and endpoint are checked here; username and password may be
            // null, which later skips authentication. The endpoint is not parsed as a URI until
            // Request runs.
            if (connectId == null)
            {
                throw new ArgumentNullException("connectdId");
            }

            if (endpoint == null)
            {
                throw new ArgumentNullException("endpoint");
            }

            this.Username = username;
            this.Password = password;
            this.ConnectId = connectId;
            this.Endpoint = endpoint;
        }

        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the connect id.
        /// </summary>
        public string ConnectId { get; set; }

        /// <summary>
        /// Gets or sets the endpoint.
        /// </summary>
        public string Endpoint { get; set; }

        /// <summary>
        /// The request tile.
        /// </summary>
        /// <param name="tileX">
        /// The tile x.
        /// </param>
        /// <param name="tileY">
        /// The tile y.
        /// </param>
        /// <param name="level">
        /// The level.
        /// </param>
        /// <param name="cancellationToken">
        /// The cancellation token.
        /// </param>
        /// <returns>
        /// The task.
        /// </returns>
        public async Task<DemTile> Request(int tileX, int tileY, int level, CancellationToken cancellationToken)
        {
            // Tile math on a square Web Mercator plane whose side equals the circumference, with
            // the origin at the centre.
            const double EarthCircumferenceMeters = 40075016.6855784;
            const double HalfEarthCircumferenceMeters = 20037508.3427892;
            const int TileSize = 256;

            var result = new DemTile();

            // Width of one tile in meters at this level. For example, if TilesAtLevel returns 4,
            // resolution is 10018754.1713946.
            var resolution = EarthCircumferenceMeters / TileSystem.TilesAtLevel(level);

            // Tile X grows eastward from the west edge. With the example above and tileX 1, MinX
            // is -10018754.17 and MaxX is 0.
            result.MinMercatorX = -HalfEarthCircumferenceMeters + (tileX * resolution);
            result.MaxMercatorX = result.MinMercatorX + resolution;
            // Tile Y grows southward from the north edge, so tileY 0 gives MaxY 20037508.34 and
            // MinY 10018754.17 in the same example.
            result.MaxMercatorY = HalfEarthCircumferenceMeters - (tileY * resolution);
            result.MinMercatorY = result.MaxMercatorY - resolution;

            // Uses the invariant culture so decimals always use '.', and "R" so the coordinates
            // round-trip without losing digits.
            var bboxKvp = string.Format(CultureInfo.InvariantCulture, "BBOX={0:R},{1:R},{2:R},{3:R}", result.MinMercatorX, result.MinMercatorY, result.MaxMercatorX, result.MaxMercatorY);
            var queryParameters = new List<string>()
                                      {
                                          "SERVICE=WMS", 
                                          "REQUEST=GetMap", 
                                          "VERSION=1.1.1", 
                                          "LAYERS=WeltaTo:Terrain", 
                                          "FORMAT=application/bil", 
                                          "TRANSPARENT=false", 
                                          "HEIGHT=256", 
                                          "WIDTH=256", 
                                          "CONNECTID=" + this.ConnectId, 
                                          "SRS=EPSG:3857", 
                                          bboxKvp
                                      };

            // Endpoint must be absolute. Standard URI resolution replaces the base's last path
            // segment with the relative path unless the base ends in '/'.
            var uriRoot = new Uri(this.Endpoint, UriKind.Absolute);
            var relativeUri = new Uri("mapservice/wmsaccess?" + string.Join("&", queryParameters), UriKind.Relative);
            var httpUri = new Uri(uriRoot, relativeUri);

            // Each call creates and disposes its own HttpClient.
            using (var client = new HttpClient())
            {
                // The header is added only when both credentials are non-null.
                if (this.Username != null && this.Password != null)
                {
                    client.DefaultRequestHeaders.Authorization = this.EncodeBasicAuthentication();
                }

                var apiResponse = await client.GetAsync(httpUri, cancellationToken).ConfigureAwait(false);
                // A non-OK status does not return yet, so the content type below is still checked
                // and can supply an error message.
                if (apiResponse.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    result.Error = true;
                }

                // A missing Content-Type header becomes "", which fails the image/bil check and
                // matches neither XML prefix below.
                var responseContentType = apiResponse.Content.Headers.ContentType == null ? "" : apiResponse.Content.Headers.ContentType.MediaType;
                if (responseContentType != "image/bil")
                {
                    result.Error = true;
                }

                if (result.Error)
                {
                    // Only XML error bodies are parsed; other error bodies return with Error set
                    // and no message.
                    if (responseContentType.StartsWith("application/vnd.ogc.se_xml") || responseContentType.StartsWith("text/xml"))
                    {
                        try
                        {
                            using (var stream = await apiResponse.Content.ReadAsStreamAsync().ConfigureAwait(false))
                            {
                                // Any parse or read failure falls into the empty catch, so the
                                // error result is still returned, just without a message.
                                var errorDoc = XDocument.Load(stream);
                                // Looks for an unqualified ServiceException first, then for one in
                                // the OGC namespace.
                                var exceptionNode = errorDoc.Descendants("ServiceException").FirstOrDefault();
                                if (exceptionNode == null)
                                {
                                    exceptionNode = errorDoc.Descendants(ogcNs + "ServiceException").FirstOrDefault();
                                }

                                if (exceptionNode != null)
                                {
                                    // Multi-line exception text is trimmed per line, blank lines
                                    // are dropped and the rest is joined with "|". For example,
                                    // "\n  Layer unknown \n \n" becomes "Layer unknown".
                                    var lines = exceptionNode.Value.Split('\n').Select(line => line.Trim()).Where(line => 
                                        !string.IsNullOrWhiteSpace(line)
                                    );
                                    var message = string.Join("|", lines);
                                    result.ErrorMessage = message;
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }

                    return result;
                }

                // 256 × 256 samples × 2 bytes = 131072. The value is a long so it compares
                // directly with the nullable long ContentLength.
                var expectedSize = (long)TileSize * TileSize * 2;

                // Validate we got something reasonable
                if (apiResponse.Content.Headers.ContentLength == null)
                    throw new Exception("WMS HTTP response Content-Length is invalid");

                // A missing or different declared length throws instead of returning an error
                // result, unlike the failures above.
                if (apiResponse.Content.Headers.ContentLength != expectedSize)
                    throw new Exception("Returned image does not have expected size " + expectedSize);

                using (var stream = await apiResponse.Content.ReadAsStreamAsync())
                {
                    var imageBuffer = new byte[expectedSize];

                    var offset = 0;
                    while (offset < expectedSize)
                    {
                        // Read may return fewer bytes than asked, so the loop keeps going until
                        // the buffer is full. If the stream ends early, the remaining bytes stay
                        // zero.
                        var read = stream.Read(imageBuffer, offset, (int)expectedSize - offset);
                        if (read == 0)
                        {
                            break;
                        }

                        offset += read;
                    }

                    for (var i = 0; i < TileSize * TileSize * 2; i += 2)
                    {
                        // Swap high byte for low ...
                        var temp = imageBuffer[i];
                        // Reverses each byte pair. On a little-endian host this makes
                        // BitConverter.ToInt16 take the first received byte of each pair as the
                        // high byte.
                        imageBuffer[i] = imageBuffer[i + 1];
                        imageBuffer[i + 1] = temp;
                    }

                    var demTile = new short[TileSize * TileSize];
                    for (var i = 0; i < TileSize * TileSize; i++)
                    {
                        // Sample i comes from bytes 2i and 2i+1 of the already swapped buffer.
                        demTile[i] = BitConverter.ToInt16(imageBuffer, i * 2);
                    }

                    result.Dem = demTile;
                    // RawDem holds the swapped bytes, not the bytes as received.
                    result.RawDem = imageBuffer;
                }
            }

            return result;

        }

        /// <summary>
        /// The encode basic authentication.
        /// </summary>
        /// <returns>
        ///   <see cref="AuthenticationHeaderValue"/>.
        /// </returns>
        private AuthenticationHeaderValue EncodeBasicAuthentication()
        {
            // ASCII encoding turns any non-ASCII character in the credentials into '?'. The
            // "user:password" pair is Base64-encoded for the Basic scheme.
            var authBytes = Encoding.ASCII.GetBytes(this.Username + ":" + this.Password);
            return new AuthenticationHeaderValue("Basic", Convert.ToBase64String(authBytes));
        }
    }
}
