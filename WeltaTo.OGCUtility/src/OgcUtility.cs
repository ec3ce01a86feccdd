/*
 * Adds or replaces query parameters in an absolute URI string and returns the rebuilt string. The
 * single-pair overload wraps its arguments in one-element arrays and passes them to the array
 * overload. That overload splits the query on '&', overwrites the first case-insensitive match for
 * each name and appends the names it did not find. The result is rebuilt from scheme, host, port
 * and path, and the port is always written, so an http address with no port gains ":80".
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace WeltaTo.OGCUtility
{
    public class OgcUtility
    {
        /// <summary>
        /// Returns a modified version of the specified URI string with the specifed query parameter
        /// name added/modified (if it already exists) to the specified value.
        /// </summary>
        ///  
        /// <example>
        /// Given a uri whose query is      "service=wms&request=getmap"
        /// 
        /// The call to UriSetQueryParameter(uri, "request", "getcapabilities")
        /// 
        /// would return a uri whose query is "service=wms&request=getcapabilities"
        /// 
        /// The call to UriSetQueryParameter(uri, "version", "1.1.0")
        /// 
        /// would return a uri whose query is "service=wms&request=getmap&version=1.1.0"
        /// </example>
        /// 
        /// <param name="uri">A URI string that contains an absolute URI</param>
        /// <param name="paramName">Name of query parameter</param>
        /// <param name="paramValue">Value for the parameter</param>
        /// <returns>Modified URI as a string</returns>
        /// 
        public static string UriSetQueryParameter(string uri, string paramName, string paramValue)
        {
          return UriSetQueryParameter(uri, new string [] {paramName}, new string [] {paramValue});
        }

        /// <summary>
        /// Returns a modified version of the specified URI string with the specifed array of query parameter
        /// names added/modified (if they already exists) to the specified value.
        /// </summary>
        ///  
        /// <example>
        /// Given a uri whose query is      "service=wms&request=getmap"
        /// 
        /// The call to UriSetQueryParameter(uri, new string[] {"request", "version"}, new string[] {"getcapabilities", "1.3.0"})
        /// 
        /// would return a uri whose query is "service=wms&request=getcapabilities&version=1.3.0"
        /// </example>
        /// 
        /// <param name="uri">A URI string that contains an absolute URI</param>
        /// <param name="paramNames">Names of query parameters</param>
        /// <param name="paramValues">Values for the parameters</param>
        /// <returns>Modified URI as a string</returns>
        /// 
        public static string UriSetQueryParameter(string uri, string [] paramNames, string [] paramValues)
        {
            // Names and values are paired by index, so the lengths are checked before the URI is
            // parsed at all.
            if (paramNames.Length != paramValues.Length)
                throw new ArgumentException("paramNames and paramValues must have the same length");

            UriBuilder uriBuilder = new UriBuilder(uri);

            // break query into individual parameters
            string query = uriBuilder.Query;
            // Query still carries its leading '?' here. Removing it keeps the first parameter from
            // reading as "?service=wms", which would fail to match "service=".
            if (query.StartsWith("?"))
            {
                query = query.Substring(1);
            }
            List<string> queryParams = query.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries).ToList();

            // Unmatched pairs are collected here and added after the loop. Existing parameters
            // keep their positions, and new ones follow in the order they were given.
            List<string> paramsNotFound = new List<string>();
            
            for(int ii = 0;  ii < paramNames.Length;  ii++)
            {
                // Appending '=' means only the full name counts, so "ver" will not match
                // "version=1.1.0".
                string name = paramNames[ii] + "=";
                bool   found = false;
                for (int jj = 0; jj < queryParams.Count; jj++)
                {
                    // The comparison ignores case, so "REQUEST=getmap" matches the name "request".
                    // The rewritten entry takes the casing from paramNames, giving
                    // "request=getcapabilities". Only the first match is rewritten, because the
                    // inner loop breaks there.
                    if (queryParams[jj].StartsWith(name, true, null))
                    {
                        queryParams[jj] = name + paramValues[ii];
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    paramsNotFound.Add(name + paramValues[ii]);
                }
            }
            queryParams.AddRange(paramsNotFound);

            // put the param list back together and set in query property
            return uriBuilder.Scheme + "://" + uriBuilder.Host + ":" + uriBuilder.Port + uriBuilder.Path + "?" + String.Join("&", queryParams);
        }
    }
}
