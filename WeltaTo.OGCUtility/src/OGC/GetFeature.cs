using System.ComponentModel;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace WeltaTo.OGCUtility.OGC
{
    /// <summary>
    /// WFS GetFeature request.  See the OGC specification WFS 2.0 specification. 
    /// </summary>
    [XmlRoot(ElementName="GetFeature", Namespace=Namespaces.Wfs)]
    public class GetFeature
    {
        /// <summary>
        /// Default for OutputFormat
        /// </summary>
        public const string DefaultOutputFormat = "text/xml; subtype=gml/3.2";
        
        /// <summary>
        /// Default for Version - corresponds to WFS 2.0.0
        /// </summary>
        public const string DefaultVersion = "2.0.0";

        /// <summary>
        /// Initializes a new instance of the GetFeature class.
        /// </summary>
        public GetFeature() 
        {
            Service = "WFS";
            Version = DefaultVersion;
            OutputFormat = DefaultOutputFormat;
            Handle = "";
        }

        /// <summary>
        /// Gets or sets Service - identifies this request as a WFS request, MUST be the literal value WFS
        /// </summary>
        [XmlAttribute(AttributeName="service")]
        public string Service { get; set; }

        /// <summary>
        /// Gets or sets Version - The version number of the WFS protocol being requested
        /// </summary>
        [XmlAttribute(AttributeName="version")]
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets OutputFormat.  This is a mime type that specifies the format of the result.
        /// "text/xml; subtype=gml/3.2" is the default and is generally supported, as is JSON 
        /// "application/json" if the web service is configured to support it. 
        /// </summary>
        [XmlAttribute(AttributeName="outputFormat")]
        public string OutputFormat { get; set; }
        
        /// <summary>
        /// Gets or sets MaxFeatures which constrains the number of features to return. (Optional)
        /// </summary>
        [XmlAttribute(AttributeName = "maxFeatures")]
        [DefaultValue(0)]
        public int MaxFeatures { get; set; }

        /// <summary>
        /// Gets or sets Handle - an optional alphanumeric value identifying the request. This value gets propagated to the response. 
        /// </summary>
        [XmlAttribute(AttributeName = "handle")]
        public string Handle { get; set; }

        /// <summary>
        /// Gets or sets Query
        /// </summary>
        public Query Query { get; set; }
    }
}
