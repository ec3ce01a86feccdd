using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace WeltaTo.OGCUtility.OGC
{
    /// <summary>
    /// Utility functions for serializing OGC Capabilities
    /// </summary>
    public static class Serializer
    {
        /// <summary>
        /// gml prefix in xml
        /// </summary>
        public const string GmlPrefix = "gml";

        /// <summary>
        /// ogc prefix in xml
        /// </summary>
        public const string OgcPrefix = "ogc";

        /// <summary>
        /// ows prefix in xml
        /// </summary>
        public const string OwsPrefix = "ows";

        /// <summary>
        /// xlink prefix in xml
        /// </summary>
        public const string XlinkPrefix = "xlink";

        /// <summary>
        /// dg prefix in xml
        /// </summary>
        public const string DgPrefix = "dg";

        /// <summary>
        /// wfs prefix in xml
        /// </summary>
        public const string WfsPrefix = "wfs";

        /// <summary>
        /// fes prefix in xml
        /// </summary>
        public const string FesPrefix = "fes";

        /// <summary>
        /// Provide an xml serializeration of obj
        /// </summary>
        /// <typeparam name="T">object being serialized</typeparam>
        /// <param name="obj">instance of object being serialized</param>
        /// <returns>String that contains xml serialization of object</returns>
        public static string Serialize<T>(T obj)
        {
            using (StringWriter sw = new StringWriter())
            {

                System.Xml.XmlWriterSettings settings = new System.Xml.XmlWriterSettings();
                settings.Indent = true;
                settings.OmitXmlDeclaration = true;
                using (XmlWriter xw = System.Xml.XmlWriter.Create(sw, settings))
                {
                    sw.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                    XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                    // the default namespace will be WFS
                    ns.Add("", Namespaces.Wfs);
                    ns.Add(GmlPrefix, Namespaces.Gml);
                    ns.Add(OgcPrefix, Namespaces.Ogc);
                    ns.Add(OwsPrefix, Namespaces.Ows);
                    ns.Add(WfsPrefix, Namespaces.Wfs);
                    ns.Add(FesPrefix, Namespaces.Fes);
                    ns.Add(XlinkPrefix, Namespaces.Xlink);
                    ns.Add(DgPrefix, Namespaces.Dg);
                    XmlSerializer xs = new XmlSerializer(typeof(T));
                    xs.Serialize(xw, obj, ns);
                }
                return sw.ToString();
            }
        }

        /// <summary>
        /// Reconstitute an object created with Serialize(T obj)
        /// </summary>
        /// <typeparam name="T">type of object to reconstitute</typeparam>
        /// <param name="xml">xml containing the object, normally created with Serialize()</param>
        /// <returns>An object of type T</returns>
        public static T Deserialize<T>(string xml)
        {
            using (var sr = new StringReader(xml))
            {
                
                using (XmlReader rdr = System.Xml.XmlReader.Create(sr))
                {
                    XmlSerializer xs = new XmlSerializer(typeof(T));

                    return (T)xs.Deserialize(rdr);
                }
            }
        }

        /// <summary>
        /// Reconstitute an object created with Serialize(T obj)
        /// </summary>
        /// <typeparam name="T">type of object to reconstitute</typeparam>
        /// <param name="stream">Stream containing the object, normally created with Serialize()</param>
        /// <returns>An object of type T</returns>
        public static T Deserialize<T>(Stream stream)
        {
            using (XmlReader rdr = System.Xml.XmlReader.Create(stream))
            {
                XmlSerializer xs = new XmlSerializer(typeof(T));

                return (T)xs.Deserialize(rdr);
            }
        }

        /// <summary>
        /// Reconstitute an object created with Serialize(T obj)
        /// </summary>
        /// <typeparam name="T">type of object to reconstitute</typeparam>
        /// <param name="reader">XmlReader containing the object, normally created with Serialize()</param>
        /// <returns>An object of type T</returns>
        public static T Deserialize<T>(this XmlReader reader)
        {
            XmlSerializer xs = new XmlSerializer(typeof(T));

            return (T)xs.Deserialize(reader);
        }

        /// <summary>
        /// Parse Linq XDocument into instance of T
        /// </summary>
        /// <typeparam name="T">Type to deserialize</typeparam>
        /// <param name="doc">Document to read</param>
        /// <returns>Instance of T</returns>
        public static T Parse<T>(XDocument doc)
        {
            using (XmlReader rdr = doc.CreateReader())
            {
                XmlSerializer xs = new XmlSerializer(typeof(T));

                return (T)xs.Deserialize(rdr);
            }
        }
    }
}
