using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace WeltaTo.OGCUtility.OGC
{
    /// <summary>
    /// Part of WFS 1.1.0 and 2.0 Capabilities specification
    /// </summary>
    public class FeatureTypeList
    {
        /// <summary>
        /// Gets or sets Operations - operations supported by the server
        /// </summary>
        [XmlArrayItem("Operation")]
        public List<string> Operations { get; set; }

        /// <summary>
        /// Gets or sets FeatureTypes
        /// </summary>
        [XmlElement("FeatureType")]
        public List<FeatureType> FeatureTypes { get; set; }

        /// <summary>
        /// Find a FeatureType by layer name.
        /// </summary>
        /// <param name="layerName">Case insensitive text to look up.  Layer names may have a prefix and namespace appended to them 
        /// with a ":".  If the prefix and namespace are present, they are stripped off and ignored in the search.</param>
        /// <returns>The matching FeatureType, or null if it is not found</returns>
        public FeatureType Lookup(string layerName)
        {
            layerName = layerName.Substring(layerName.LastIndexOf(':') + 1);
            foreach(FeatureType ft in FeatureTypes)
            {
                int pos = ft.Name.IndexOf(':');
                if (pos == -1)
                {
                    if (String.Compare(ft.Name, layerName, true) == 0)
                        return ft;
                }
                else
                {
                    string suffix = ft.Name.Substring(pos+1);
                    if (String.Compare(suffix, layerName, true) == 0)
                        return ft;
                }
            }
            return null;
        }
    }
}
