using System;
using System.IO;
using System.Net;
using System.Net.Mime;

namespace WeltaTo.OGCUtility
{
    public class OgcWebResponse : IDisposable
    {
        public HttpStatusCode HttpStatus { get; set; }
        public bool IsSuccessStatusCode { get; set; }
        public MemoryStream MemoryStream { get; set; }
        public ContentType ContentType { get; set; }

        // The MemoryStream holds no unmanaged resource, and ExceptionDialog still reads it
        // from an OgcWebException after the using block, so it stays open.
        public void Dispose()
        {
        }
    }
}
