/*
 * Sends GET or POST requests to an OGC web service and turns the XML reply into a typed object.
 * Both ExecuteOgcRequest overloads fetch through ExecuteHttpRequestAsync, which buffers the whole
 * body into a MemoryStream along with status and media type, then pass it to ParseOgcResult. The
 * parser rejects a missing or HTML content type, loads the XML and picks the deserialization
 * target from the root element's qualified name. It raises OgcWebException carrying the buffered
 * response for anything it does not recognise.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Mime;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using WeltaTo.OGCUtility.OGC;
using log4net;

namespace WeltaTo.OGCUtility
{
	public class OgcWeb
	{
		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public static async Task<object> ExecuteOgcRequest(string url, NetworkCredential credential, CancellationToken token)
		{
			logger.Info("Entered ExecuteOgcRequest.  url=" + url);

			var response = await ExecuteHttpGetRequestAsync(url, credential, token).ConfigureAwait(false);

			return ParseOgcResult(response, url);
		}

		public static async Task<object> ExecuteOgcRequest(string url, string body, NetworkCredential credential, CancellationToken token)
		{
			logger.Info("Entered ExecuteOgcRequest.  url=" + url);

			var response = await ExecuteHttpPostRequestAsync(url, body, credential, token).ConfigureAwait(false);

			return ParseOgcResult(response, url);
		}


		/// <summary>
		/// The returned type depends on the root element, so callers must check the runtime type;
		/// an ExceptionReport is returned as a value, not thrown.
		/// </summary>
		private static object ParseOgcResult(OgcWebResponse response, string url)
		{
			// ContentType stays null when the header was absent or could not be parsed, so both
			// cases end here.
			if (response.ContentType == null)
				throw new OgcWebException("Exception executing OGC request.  Response had no Content-Type:  " + url, response);

			if (response.ContentType.MediaType == "text/html")
				throw new OgcWebException("Exception executing OGC request.  Result is HTML:  " + url, response);

			logger.Info("Request completed and result obtained");
		    XDocument document = null;

            try
            {
                // Reads from the buffered stream, which ExecuteHttpRequestAsync left at position
                // 0.
                document = XDocument.Load(response.MemoryStream);
            }
            catch (Exception)
            {
                // The parse exception is not attached; only this generic message reaches the
                // caller.
                throw new Exception("Result of web request is not an XML document");
            }


		    var root = document.Root;

		    logger.Info("Read XDocument");
			logger.Info("Result is " + root.Name);

			// Matching compares namespace and local name together, so a known local name in
			// another namespace falls through to the final throw.
			if (root.Name == Namespaces.OwsNs + "ExceptionReport")
			{
				logger.Info(root.ToString(System.Xml.Linq.SaveOptions.DisableFormatting));
				return root.CreateReader().Deserialize<ExceptionReport>();
			}

			if (root.Name == Namespaces.WfsNs + "WFS_Capabilities")
				return root.CreateReader().Deserialize<WfsCapabilities>();

			if (root.Name == Namespaces.WmtsNs + "Capabilities")
				return root.CreateReader().Deserialize<WmtsCapabilities>();
			
			if (root.Name == Namespaces.WfsNs + "TransactionResponse")
				return root.CreateReader().Deserialize<TransactionResponse>();

			if (root.Name == Namespaces.WfsNs + "ValueCollection")
				return root.CreateReader().Deserialize<ValueCollection>();

			throw new OgcWebException("Unsupported result returned by OGC request:  " + url, response);
		}

	    /// <summary>
	    /// Builds a Basic header from "user:password" as ASCII then Base64; user "a" with password
	    /// "b" gives "a:b" and the value "YTpi".
	    /// </summary>
	    public static AuthenticationHeaderValue EncodeBasicAuthentication(NetworkCredential credential)
	    {
	        var authenticationBytes = Encoding.ASCII.GetBytes(credential.UserName + ":" + credential.Password);
	        return new AuthenticationHeaderValue("Basic", Convert.ToBase64String(authenticationBytes));
	    }

	    /// <summary>
	    /// Passing a null body is what makes ExecuteHttpRequestAsync issue a GET.
	    /// </summary>
	    public static async Task<OgcWebResponse> ExecuteHttpGetRequestAsync(string url, NetworkCredential credentials, CancellationToken token)
		{
			return await ExecuteHttpRequestAsync(url, null, credentials, token).ConfigureAwait(false);
		}
		public static async Task<OgcWebResponse> ExecuteHttpPostRequestAsync(string url, string body, NetworkCredential credentials, CancellationToken token)
		{
			// The UTF-8 body stream is disposed only after the awaited request has finished
			// sending it.
			using (var memoryBody = new MemoryStream(Encoding.UTF8.GetBytes(body)))
				return await ExecuteHttpRequestAsync(url, memoryBody, credentials, token).ConfigureAwait(false);
		}

		/// <summary>
		/// A null body means GET, otherwise POST with the stream as raw content; a non-success
		/// status is recorded, not thrown, so error replies such as ExceptionReport still reach the
		/// parser.
		/// </summary>
		public static async Task<OgcWebResponse> ExecuteHttpRequestAsync(string url, Stream body, NetworkCredential credential, CancellationToken token)
		{
			logger.Info("Entered ExecuteHttpRequestAsync.  url=" + url);
			// A new client is created and disposed for every call, so the response must be fully
			// buffered before this block ends.
			using (var client = new HttpClient())
			{
				if (credential != null)
				{
					client.DefaultRequestHeaders.Authorization = EncodeBasicAuthentication(credential);
				}
				HttpResponseMessage response;
				if (body == null)
				{
					logger.Info("Making GET request");
					// GET failures are rethrown with the URL and every message along the
					// InnerException chain; POST failures propagate unchanged.
					try
					{
						response = await client.GetAsync(url, token).ConfigureAwait(false);
						logger.Info("Received response");
					}
					catch (Exception exp)
					{
						var errorMessage = "Exception making web request:  " + url + Environment.NewLine + GenerateExceptionMessage(exp);
						throw new Exception(errorMessage, exp);
					}
				}
				else
				{
					// StreamContent sets no Content-Type header of its own for the posted body.
					var content = new StreamContent(body);
					logger.Info("Making POST request");
					response = await client.PostAsync(url, content, token).ConfigureAwait(false);
					logger.Info("Received response");
				}

				var result = new OgcWebResponse();

				result.HttpStatus = response.StatusCode;
				result.IsSuccessStatusCode = response.IsSuccessStatusCode;

				try
				{
					if (response.Content.Headers.Contains("Content-Type"))
					{
						var contentType = response.Content.Headers.GetValues("Content-Type").FirstOrDefault();
						if (contentType != null)
						{
							//Content type may be something like "text/xml; charset=utf-8"
							//We only want "text/xml".
							var arrayContentType = contentType.Split(';');
							var mediaType = arrayContentType.FirstOrDefault();
							logger.Info("Setting content type to \"" + mediaType + "\"");
							// The ContentType constructor throws on a malformed media type; the
							// catch below swallows that and leaves ContentType null.
							result.ContentType = new ContentType(mediaType);
						}
					}
				}
				catch (Exception)
				{
					//Intentionally continue in the case the Content-Type is not valid
				}

				logger.Info("IsSuccessStatusCode=" + response.IsSuccessStatusCode);

				// Copying into a MemoryStream and rewinding to 0 keeps the body readable from the
				// start after the response and client are disposed.
				using (var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
				{
					result.MemoryStream = new MemoryStream();
					stream.CopyTo(result.MemoryStream);
					result.MemoryStream.Position = 0;
				}

				return result;
			}
		}

		/// <summary>
		/// Appends each Message from the outer exception inward, one per line; an exception with
		/// one inner exception yields two lines.
		/// </summary>
		private static string GenerateExceptionMessage(Exception exp)
		{
			var result = new StringBuilder();

			while (exp != null)
			{
				result.AppendLine(exp.Message);

				exp = exp.InnerException;
			}
			return result.ToString();
		}
	}
}
