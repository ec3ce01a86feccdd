using System;
using System.IO;
using System.Net;
using System.Text;

namespace WeltaTo.ImageConnect.Services
{
	public class OGCRequest
	{
		public Uri Uri { get; set; }
		public ICredentials Credentials { get; set; }
		public string Body { get; set; }
	}

	// Define what data to pass to the subscriber when the ExecuteRequest function completes,
	// a Result of byte array
	public class OGCHandlerArgs : EventArgs { public Byte[] Result { get; set; } }

	// Define what data to pass to the subscriber when the ExecuteRequest function fails,
	// an exception. If exception is caught inside try block, OperationError event will get raised
	public class OGCHandlerEventArgs : EventArgs { public Exception Exception { get; set; } }

	// Class responsible for making http(GET/POST) requests and returning back the result
	public class OGCHandler
	{
		public EventHandler OperationDone;
		public EventHandler OperationError;

		public void ExecuteRequest(OGCRequest request)
		{
			try
			{
				WebRequest webRequest = WebRequest.Create(request.Uri);
				webRequest.Credentials = request.Credentials;

				// This causes the headers to considered each time, even if originally challenged with no credentials
				webRequest.PreAuthenticate = true;

				if (request.Body != null)
				{
					webRequest.Method = "POST";

					// Avoid sending the BOM http://stackoverflow.com/questions/1835712/byte-order-mark-in-wcf
					Encoding encoding = new UTF8Encoding(false);
					byte[] buffer = encoding.GetBytes(request.Body);
					webRequest.ContentLength = buffer.Length;
					webRequest.ContentType = "text/xml;charset=utf-8";
					using (Stream requestStream = webRequest.GetRequestStream())
					{
						requestStream.Write(buffer, 0, buffer.Length);
					}
				}

				OGCHandlerArgs args = new OGCHandlerArgs();

				WebResponse webResponse = webRequest.GetResponse();
				Stream responseStream = webResponse.GetResponseStream();
				try
				{
					// Copy the response stream to a memory stream and retrieve a byte array
					using (MemoryStream memoryStream = new MemoryStream())
					{
						responseStream.CopyTo(memoryStream);

						memoryStream.Position = 0;
						args.Result = memoryStream.ToArray();
					}

					// Return the response
					if (this.OperationDone != null)
						this.OperationDone(this, args);
				}
				finally
				{
					if (responseStream != null)
						responseStream.Close();
				}
			}
			catch (Exception exc)
			{
				if (this.OperationError != null)
				{
					OGCHandlerEventArgs args = new OGCHandlerEventArgs() { Exception = exc };
					this.OperationError(this, args);
				}
			}
		}
	}
}
