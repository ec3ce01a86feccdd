using System.Xml.Serialization;
using System.Xml.Schema;

namespace WeltaTo.OGCUtility.OGC
{
    /// <summary>
    /// HTTP operations that are supported
    /// </summary>
    public class HTTP
    {
        /// <summary>
        /// Gets or sets GET
        /// </summary>
        public RequestMethod Get { get; set; }

        /// <summary>
        /// Gets or sets POST
        /// </summary>
        public RequestMethod Post { get; set; }

    }
}
