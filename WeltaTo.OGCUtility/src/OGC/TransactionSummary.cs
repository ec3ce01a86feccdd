using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace WeltaTo.OGCUtility.OGC
{
    /// <summary>
    /// Represents a summary of the action results in a WFS 2.0 transaction response.
    /// This section identifies the number of transaction actions performed.
    /// </summary>
    public class TransactionSummary
    {
        /// <summary>
        /// Gets or sets TotalInserted
        /// </summary>
        [XmlElement("totalInserted")]
        public int TotalInserted {get;set;}

        /// <summary>
        /// Gets or sets TotalUpdated
        /// </summary>
        [XmlElement("totalUpdated")]
        public int TotalUpdated {get;set;}

        /// <summary>
        /// Gets or sets TotalDeleted
        /// </summary>
        [XmlElement("totalDeleted")]
        public int TotalDeleted {get;set;}

        /// <summary>
        /// Gets or sets TotalReplaced
        /// </summary>
        [XmlElement("totalReplaced")]
        public int TotalReplaced {get;set;}
    }
}
