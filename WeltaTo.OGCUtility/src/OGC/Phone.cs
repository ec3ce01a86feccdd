using System.Xml.Serialization;
using System.Xml.Schema;

namespace WeltaTo.OGCUtility.OGC
{
    /// <summary>
    /// Phone numbers
    /// </summary>
    public class Phone
    {
        /// <summary>
        /// Gets or sets phone number
        /// </summary>
        public string Voice { get; set; }

        /// <summary>
        /// Gets or sets fax number
        /// </summary>
        public string Facsimile { get; set; }

    }
}
