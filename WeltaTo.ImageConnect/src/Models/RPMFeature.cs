/*
 * Feature record for change polygons read from a WFS GetFeature response. ParseWfsResult walks
 * every RPMChangePolygons element in the namespace held by dg and hands each element to a
 * WfsFeatureClass reader, yielding one RPMFeature per element. Because it uses yield return, no
 * element is read until the caller enumerates the result.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Xml.Linq;

using WeltaTo.OGCUtility;
using ESRI.ArcGIS.Geometry;

namespace WeltaTo.ImageConnect.Models
{
    public class RPMFeature
    {
        public string id { get; set; }
        public int ChangeDate { get; set; }
        public string Type { get; set; }
        public int Year_Month { get; set; }
        public int Year { get; set; }
        public int VegChange { get; set; }
        public IPolygon Shape { get; set; }

        /// <summary>
        /// Parse the GetFeature request response into WFSFeatures.
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<RPMFeature> ParseWfsResult(XDocument doc)
        {
            XNamespace dg = "http://www.weltato.com";
            WfsFeatureClass<RPMFeature> reader = new WfsFeatureClass<RPMFeature>();
            
            foreach (var feature in doc.Descendants(dg + "RPMChangePolygons"))
            {
                yield return reader.ReadWFSFeature(feature);
            }
        }
    }
}
