using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace WeltaTo.OGCUtility.OGC
{
    /// <summary>
    /// Exception generated as a result of some kind of failure processing an OGC request.
    /// </summary>
    public class OgcException
    {
        /// <summary>
        /// Gets or sets the code identifying the type of the exception. (See the WFS 2.0 specification)
        /// </summary>
        [XmlAttribute("exceptionCode")]
        public string ExceptionCode {get;set;}

        /// <summary>
        /// Gets or sets the piece of the request that generated the exception
        /// </summary>
        [XmlAttribute("locator")]
        public string Locator { get; set; }

        /// <summary>
        /// Gets or sets Exception text
        /// </summary>
        [XmlElement("ExceptionText")]
        public List<string> ExceptionText {get;set;}
    }
}
