using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace WeltaTo.OGCUtility.OGC
{
    /// <summary>
    /// Class corresponding to Contents element in WMTS capabilities
    /// </summary>
    public class Contents
    {
        /// <summary>
        /// Gets or sets Layers
        /// </summary>
        [XmlElement("Layer", Namespace=Namespaces.Wmts)]
        public List<Layer> Layers { get; set; }

        /// <summary>
        /// Gets or sets TileMatrixSets
        /// </summary>
        [XmlElement("TileMatrixSet")]
        public List<TileMatrixSet> TileMatrixSets { get; set; }
    }
}
