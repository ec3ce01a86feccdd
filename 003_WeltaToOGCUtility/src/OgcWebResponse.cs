using System.IO;
using System.Net;
using System.Net.Mime;

namespace WeltaTo.OGCUtility
{
    public class OgcWebResponse
    {
        public HttpStatusCode HttpStatus { get; set; }
        public bool IsSuccessStatusCode { get; set; }
        public MemoryStream MemoryStream { get; set; }
        public ContentType ContentType { get; set; }
    }
}
