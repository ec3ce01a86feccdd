using System.Xml.Serialization;
using System.Xml.Schema;

namespace WeltaTo.OGCUtility.OGC
{
    /// <summary>
    /// Information about the provided of a WFS web service
    /// </summary>
    public class ServiceProvider
    {
        /// <summary>
        /// Gets or sets ProviderName
        /// </summary>
        public string ProviderName { get; set; }

        /// <summary>
        /// Gets or sets ProviderSite
        /// </summary>
        public ProviderSite ProviderSite { get; set; }

        /// <summary>
        /// Gets or sets ServiceContact
        /// </summary>
        public ServiceContact ServiceContact { get; set; }
    }
}
