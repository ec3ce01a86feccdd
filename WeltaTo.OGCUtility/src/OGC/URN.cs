using System;

namespace WeltaTo.OGCUtility.OGC
{
    /// <summary>
    /// Utility functions for URNs.  Providers tend to put slightly non-standard URNs into
    /// their responses.  This class
    /// contains adhoc utility functions to deal with that.
    /// </summary>
    public class URN
    {
        /// <summary>
        /// Search for an EPSG code in a urn.  
        /// </summary>
        /// <param name="urn">string that may be a urn</param>
        /// <param name="epsgCode">epsg code, if any was found</param>
        /// <returns>True if an EPSG code string was found</returns>
        public static bool ExtractEpsg(string urn, ref int epsgCode)
        {
            if (urn == null)
                throw new ArgumentNullException("urn");

            char[] commaDelim = new char[] { ',' };
            char[] colonDelim = new char[] { ':' };
            urn = urn.ToLower();
            string[] parts = urn.Split(commaDelim);
            foreach (string part in parts)
            {
                string[] components = part.Split(colonDelim);
                int epsgIndex = Array.IndexOf(components, "epsg");
                if (epsgIndex >= 0 && (epsgIndex + 2 == components.Length))
                {

                    if (Int32.TryParse(components[epsgIndex + 1], out epsgCode))
                        return true;
                }
                else if (epsgIndex >= 0 && (epsgIndex + 3 == components.Length))
                {

                    if (Int32.TryParse(components[epsgIndex + 2], out epsgCode))
                        return true;
                }
            }
            return false;
        }
    }
}
