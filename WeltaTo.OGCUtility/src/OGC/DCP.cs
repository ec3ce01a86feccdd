using System.Xml.Serialization;
using System.Xml.Schema;

namespace WeltaTo.OGCUtility.OGC
{
    /// <summary>
    /// Contains information for distributed computing platform endpoints for web services
    /// </summary>
    public class DCP
    {
        /// <summary>
        /// Gets or sets HTTP
        /// </summary>
        public HTTP HTTP { get; set; }

    }
}
