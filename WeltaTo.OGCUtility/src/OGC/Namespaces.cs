using System;
using System.Xml.Linq;

namespace WeltaTo.OGCUtility.OGC
{
    ///<summary>
    /// Various namespaces that we work with.
    ///</summary>
    public class Namespaces
    {
        /// <summary>
        /// String representation of the Xsd Namespace
        /// </summary>
        public const string Xsd = "http://www.w3.org/2001/XMLSchema";

        /// <summary>
        /// String representation of the Xsi namespace
        /// </summary>
        public const string Xsi = "http://www.w3.org/2001/XMLSchema-instance";

        /// <summary>
        /// String representation of the Xlink namespace
        /// </summary>
        public const string Xlink = "http://www.w3.org/1999/xlink";

        /// <summary>
        /// String representation of the Gml namespace
        /// </summary>
        public const string Gml = "http://www.opengis.net/gml/3.2";

        /// <summary>
        /// String representation of the Ogc namespace
        /// </summary>
        public const string Ogc = "http://www.opengis.net/ogc";

        /// <summary>
        /// String representation of the Ows namespace
        /// </summary>
        public const string Ows = "http://www.opengis.net/ows/1.1";

        /// <summary>
        /// String representation of the Wfs namespace
        /// </summary>
        public const string Wfs = "http://www.opengis.net/wfs/2.0";

        /// <summary>
        /// String representation of the Wmts namespace
        /// </summary>
        public const string Wmts = "http://www.opengis.net/wmts/1.0";

        /// <summary>
        /// String representation of the Fes namespace
        /// </summary>
        public const string Fes = "http://www.opengis.net/fes/2.0";

        /// <summary>
        /// Weltato Namespace
        /// </summary>
        public const string Dg = "http://www.weltato.com";

        /// <summary>
        /// STatic reference for Xsd namespace
        /// </summary>
        public static readonly XNamespace XsdNs = Xsd;
        /// <summary>
        /// Static reference for Xsi namespace
        /// </summary>
        public static readonly XNamespace XsiNs = Xsi;
        /// <summary>
        /// Static reference for Xlink namespace
        /// </summary>
        public static readonly XNamespace XlinkNs = Xlink;
        /// <summary>
        /// Static reference for Gml namespace
        /// </summary>
        public static readonly XNamespace GmlNs = Gml;
        /// <summary>
        /// Static reference for Ogc namespace
        /// </summary>
        public static readonly XNamespace OgcNs = Ogc;
        /// <summary>
        /// Static reference for Ows namespace
        /// </summary>
        public static readonly XNamespace OwsNs = Ows;
        /// <summary>
        /// Static reference for Wfs namespace
        /// </summary>
        public static readonly XNamespace WfsNs = Wfs;
        /// <summary>
        /// Static reference for Wmts namespace
        /// </summary>
        public static readonly XNamespace WmtsNs = Wmts;
        /// <summary>
        /// Static reference for Fes namespace
        /// </summary>
        public static readonly XNamespace FesNs = Fes;
        /// <summary>
        /// Static reference for WeltaTo namespace
        /// </summary>
        public static readonly XNamespace DgNs = Dg;

        /// <summary>
        /// Add or change a namespace prefix on a name 
        /// </summary>
        /// <param name="value">The xml element to change.  Should not include a prefix.</param>
        /// <param name="prefix">The prefix to set on the name.  Should not include a ':' character</param>
        /// <returns>The new string with the prefix added to any current prefixes removed.</returns>
        public static string SetPrefix(string value, string prefix)
        {
            if (prefix.Contains(":"))
                throw new ArgumentException("prefix must not contain a colon");

            int pos = value.IndexOf(':');
            if (pos == -1)
                return prefix + ":" + value;
            else
                return prefix + ":" + value.Substring(pos + 1);
        }

        /// <summary>
        /// Remove the namespace prefix from a name. 
        /// </summary>
        /// <param name="value">A string that may have a namespace prefix, such as "wfs:GetFeature"</param>
        /// <returns>The string with the prefix removed, such as "GetFeature"</returns>
        public static string RemovePrefix(string value)
        {
            int pos = value.IndexOf(':');
            if (pos == -1)
                return value;
            else
                return value.Substring(pos + 1);
        }

    }
}
