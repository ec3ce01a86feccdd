using System.Xml.Serialization;
using System.Xml.Schema;

namespace WeltaTo.OGCUtility.OGC
{
    /// <summary>
    /// A WMTS web service describes its layers and service information with a document.  
    /// This class represents the document for a WMTS service.
    /// </summary>
    /// <remarks>See GetCapabilities request in the WMTS 1.0.0 specification.  This class wraps the 
    /// <code>Capabilities</code> element in a WMTS Capabilities removing WMS elements and adding WMTS elements to the base schema.</remarks>
    [XmlRoot(ElementName="Capabilities", Namespace=Namespaces.Wmts)]
    public class WmtsCapabilities : Capabilities
    {
        /// <summary>
        /// Gets or sets Contents
        /// </summary>
        public Contents Contents {get;set;}

        /// <summary>
        /// Gets or sets ServiceMetaDataURL
        /// </summary>
        public ServiceMetadataURL ServiceMetadataURL {get;set;}
    }

}
