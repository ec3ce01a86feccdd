using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System;

namespace WeltaTo.OGCUtility.OGC
{
    /// <summary>
    /// WFS GetPropertyValue request.  See the OGC specification WFS 2.0.0 for more info
    /// </summary>
    [XmlRoot(ElementName="GetPropertyValue", Namespace=Namespaces.Wfs)]
    public class GetPropertyValue
    {
        /// <summary>
        /// Default for Version - corresponds to WFS 2.0.0
        /// </summary>
        public const string DefaultVersion = "2.0.0";
        /// <summary>
        /// Default for OutputFormat
        /// </summary>
        public const string DefaultOutputFormat = "text/xml; subtype=gml/3.2";

        /// <summary>
        /// Initializes a new instance of the GetPropertyValue class.
        /// </summary>
        public GetPropertyValue()
        {
            Service = "WFS";
            Version = DefaultVersion;
            OutputFormat = DefaultOutputFormat;
            Resolve = "local";
            ResolveDepth = "*";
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
        /// Gets or sets Resolve - constrains resolution of names of property that are references
        /// </summary>
        [XmlAttribute(AttributeName = "resolve")]
        public string Resolve { get; set; }

        /// <summary>
        /// Gets or sets ResolveDepth - constrains the depth that referenced objects are resolved
        /// </summary>
        [XmlAttribute(AttributeName = "resolveDepth")]
        public string ResolveDepth { get; set; }

        /// <summary>
        /// Gets or sets ValueReference - required.  Specifies the name of the feature attribute
        /// whose value is being returned.
        /// </summary>
        [XmlAttribute(AttributeName = "valueReference")]
        public string ValueReference { get; set; }

        /// <summary>
        /// Gets or sets Query
        /// </summary>
        [XmlElement]
        public Query Query { get; set; }
    }
}
