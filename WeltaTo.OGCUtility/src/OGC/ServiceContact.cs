using System.Xml.Serialization;
using System.Xml.Schema;

namespace WeltaTo.OGCUtility.OGC
{
    /// <summary>
    /// Service Contact information
    /// </summary>
    public class ServiceContact
    {
        /// <summary>
        /// Gets or sets IndividualName
        /// </summary>
        public string IndividualName { get; set; }

        /// <summary>
        /// Gets or sets PositionName
        /// </summary>
        public string PositionName { get; set; }

        /// <summary>
        /// Gets or sets ContactInfo
        /// </summary>
        public ContactInfo ContactInfo { get; set; }
    }
}
