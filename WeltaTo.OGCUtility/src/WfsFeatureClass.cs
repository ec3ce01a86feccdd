using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using WeltaTo.OGCUtility.OGC;
using ESRI.ArcGIS.Geometry;

namespace WeltaTo.OGCUtility
{
    /// <summary>
    /// Class for converting OGC data to feature objects
    /// </summary>
    /// <typeparam name="T">Class type to convert feature to</typeparam>
    public class WfsFeatureClass<T> where T : new()
    {
        /// <summary>
        /// Public instance properties of T, keyed by lower case name
        /// </summary>
        private Dictionary<string, PropertyInfo> props;

        /// <summary>
        /// Lower case name of the geometry property of T
        /// </summary>
        private string shapeName;

        /// <summary>
        /// Initializes a new instance of the WfsFeatureClass class.
        /// </summary>
        public WfsFeatureClass()
        {
            UnrecognizedWfsAttributes = new HashSet<string>();
            ConversionErrorCounts = new Dictionary<string, int>();
            var propArray = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);
            props = propArray.ToDictionary(p => p.Name.ToLower());
            shapeName = propArray.Where(p => typeof(IGeometry).IsAssignableFrom(p.PropertyType)).Select(p => p.Name.ToLower()).FirstOrDefault();
            if (shapeName == null)
                throw new Exception("Type "+typeof(T).Name+ " has no public instance property of type IGeometry");
        }

        /// <summary>
        /// Gets the set of element names contained in OGC features that are not properties of the object
        /// </summary>
        public HashSet<string> UnrecognizedWfsAttributes {get; private set;}

        /// <summary>
        /// Gets the count of XML elements that could not be converted to the target class during processing
        /// </summary>
        public Dictionary<string, int> ConversionErrorCounts { get; private set; }

        /// <summary>
        /// Local name used for identifier in gml
        /// </summary>
        private static readonly string gmlIdAttName = "id";

        /// <summary>
        /// Fully qualified name for gml id
        /// </summary>
        private static readonly XName gmlIdAttribute = OGC.Namespaces.GmlNs + gmlIdAttName;

        /// <summary>
        /// Reads an ogc element and creates an instance of class T from the XContainer
        /// </summary>
        /// <param name="featureElement">An OGC element that contains feature attributes</param>
        /// <returns>An instance of T</returns>
        public T ReadWFSFeature(XElement featureElement)
        {
            T output = new T();
            GML gmlReader = new GML();
            var id = featureElement.Attribute(gmlIdAttribute);
            if (id != null)
            {
                PropertyInfo idProp;
                if (props.TryGetValue(gmlIdAttName, out idProp))
                {
                    try
                    {
                        idProp.SetValue(output, Convert.ChangeType(id.Value, Nullable.GetUnderlyingType(idProp.PropertyType) ?? idProp.PropertyType, CultureInfo.InvariantCulture), null);
                    }
                    catch (Exception)
                    {
                        CountConversionError(gmlIdAttName);
                    }
                }
            }
            foreach (var elem in featureElement.Elements())
            {
                string name = elem.Name.LocalName.ToLower();
                PropertyInfo prop;
                props.TryGetValue(name, out prop);
                if (prop == null)
                {
                    UnrecognizedWfsAttributes.Add(name);
                }
                else
                {
                    if (name == shapeName)
                    {
                        try
                        {
                            XElement geomElem = elem.Elements().FirstOrDefault();
                            if (geomElem == null)
                            {
                                CountConversionError(name);
                            }
                            else
                            {
                                prop.SetValue(output, gmlReader.GmlToGeometry(geomElem), null);
                            }
                        }
                        catch(Exception)
                        {
                            CountConversionError(name);
                        }
                    }
                    else
                    {
                        try
                        {
                            prop.SetValue(output, Convert.ChangeType(elem.Value, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType, CultureInfo.InvariantCulture), null);
                        }
                        catch (Exception ) 
                        {
                            CountConversionError(name);
                        }
                    }
                }
            }
            return output;
        }

        /// <summary>
        /// Increment conversion error count
        /// </summary>
        /// <param name="name">element name in ogc that can't be converted</param>
        private void CountConversionError(string name)
        {
            if (!ConversionErrorCounts.ContainsKey(name))
                ConversionErrorCounts[name] = 0;
            ++ConversionErrorCounts[name];
        }
    }
}
