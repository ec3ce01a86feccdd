/*
 * Exception for OGC requests that keeps the buffered OgcWebResponse, so handlers can still read
 * its status, content type and body after the failure.
 */
using System;

namespace WeltaTo.OGCUtility
{
    public class OgcWebException : Exception
    {
        public OgcWebResponse WebResponse { get; set; }

        public OgcWebException(string message, OgcWebResponse webResponse)
            : base(message)
        {
            WebResponse = webResponse;
        }
        public OgcWebException(string message, OgcWebResponse webResponse, Exception exp)
            : base(message, exp)
        {
            WebResponse = webResponse;
        }
    }
}
