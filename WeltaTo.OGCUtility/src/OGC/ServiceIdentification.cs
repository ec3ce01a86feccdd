using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace WeltaTo.OGCUtility.OGC
{
    /// <summary>
    /// Identifies a WFS service
    /// </summary>
    public class ServiceIdentification
    {
        /// <summary>
        /// Gets or sets Title
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets Abstract - long description (not used)
        /// </summary>
        public string Abstract {get;set;}

        /// <summary>
        /// Gets or sets Keywords (not used)
        /// </summary>
        [XmlArrayItem("Keyword")]
        public List<string> Keywords {get;set;}

        /// <summary>
        /// Gets or sets ServiceType
        /// </summary>
        public string ServiceType {get;set;}

        /// <summary>
        /// Gets or sets the WMS version number
        /// </summary>
        public string ServiceTypeVersion {get;set;}

        /// <summary>
        /// Gets or sets Fees (not used)
        /// </summary>
        public string Fees {get;set;}

        /// <summary>
        /// Gets or sets AccessConstraints (not used)
        /// </summary>
        public string AccessConstraints { get; set; }
    }
}
