/*
 * Represents one feature type of a WFS server, found through its capabilities document, and moves
 * its data between the server and ArcGIS geodatabase feature classes. The usual order is:
 * construct it, call DescribeFeatureTypeTask to load the schema and the single spatial attribute,
 * then let FeatureClassFieldsFromDescription turn that schema into IFields, a spatial reference
 * and a geometry type. DownloadToFeatureClass creates or fills a feature class by streaming a
 * GetFeature response and converting each feature element through SetFeatureValues and
 * SetFieldFromString. GetFeatures and ExecuteTransaction return raw server XML instead. Every
 * request is POSTed to the URL built by CreateWfsUrl, and type names in requests carry the "dg:"
 * prefix.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using log4net;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using WeltaTo.ArcGisUtility;

namespace WeltaTo.OGCUtility
{
    public class WfsLayer
    {
        /// <summary>
        /// Used by SetFeatureValues to record WFS attributes that have no matching field or whose
        /// text cannot be converted; those values are skipped rather than failing the feature.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Name of the object id field that FeatureClassFieldsFromDescription always places first
        /// in the generated fields.
        /// </summary>
        public const string ObjectIdFieldName = "ObjectId";
        /// <summary>
        /// Name of the 64-character string field placed second; DownloadToFeatureClass writes each
        /// feature's gml:id into it when the target class has such a field.
        /// </summary>
        public const string GmlIdFieldName = "GmlId";

        /// <summary>
        /// Maps the local part of an xsd type (after its prefix is stripped) to a geodatabase field
        /// type, ignoring case. Schema elements whose xsd type is not listed here get no field at
        /// all. Booleans become small integers and are converted to 0 or 1 in SetFieldFromString.
        /// </summary>
        private static Dictionary<string, esriFieldType> xsdTypeMapping = new Dictionary<string, esriFieldType>(StringComparer.OrdinalIgnoreCase)
        {
            { "string", esriFieldType.esriFieldTypeString },
            { "float", esriFieldType.esriFieldTypeSingle },
            { "double", esriFieldType.esriFieldTypeDouble },
            { "boolean", esriFieldType.esriFieldTypeSmallInteger },
            { "byte", esriFieldType.esriFieldTypeSmallInteger },
            { "int", esriFieldType.esriFieldTypeInteger },
            { "short", esriFieldType.esriFieldTypeSmallInteger },
            { "long", esriFieldType.esriFieldTypeInteger },
            { "datetime", esriFieldType.esriFieldTypeDate },
        };

        /// <summary>
        /// Only GML multi-surface properties are recognised as geometry and become polygons; any
        /// other GML type makes FeatureClassFieldsFromDescription throw.
        /// </summary>
        private static Dictionary<string, esriGeometryType> gmlTypeMapping = new Dictionary<string, esriGeometryType>(StringComparer.OrdinalIgnoreCase)
        {
            { "MultiSurfacePropertyType", esriGeometryType.esriGeometryPolygon },
        };

        public OGC.WfsCapabilities Capabilities { get; private set; }
        public NetworkCredential Credential { get; set; }
        public string FeatureTypeNamespace { get; private set; }
        public string FeatureTypeName { get; private set; }
        public OGC.FeatureType FeatureType { get; private set; }
        /// <summary>
        /// Root of the DescribeFeatureType response; stays null until DescribeFeatureTypeTask
        /// succeeds, and FeatureClassFieldsFromDescription depends on it.
        /// </summary>
        public XElement FeatureTypeSchema { get; private set; }
        /// <summary>
        /// Built once by FeatureClassFieldsFromDescription, together with ShapeFieldName,
        /// GeometryType and SpatialReference.
        /// </summary>
        public IFields Fields { get; private set; }
        public string ShapeFieldName { get; private set; }
        public esriGeometryType GeometryType { get; private set; }
        public string SpatialAttributeName { get; private set; }
        public ISpatialReference SpatialReference { get; private set; }
        /// <summary>
        /// Path that replaces the path of the capabilities URL in CreateWfsUrl; null keeps the URL
        /// unchanged.
        /// </summary>
        public string FixWfsUrlPath { get; private set; }

        public WfsLayer(OGC.WfsCapabilities capabilities, NetworkCredential credential, string featureTypeNamespace, string featureTypeName, string fixWfsUrlPath)
        {
            // The lookup runs before any property is assigned, so an unknown feature type name
            // throws without building a half-set layer.
            FeatureType = capabilities.FeatureTypeList.Lookup(featureTypeName);
            if (FeatureType == null)
                throw new Exception("FeatureTypeList has no feature type named \"" + featureTypeName + "\"");

            Capabilities = capabilities;
            FeatureTypeNamespace = featureTypeNamespace;
            FeatureTypeName = featureTypeName;
            Credential = credential;

            // A path without a leading slash gets one so it can be appended directly after the URL
            // authority, e.g. "wfs" becomes "/wfs".
            if (fixWfsUrlPath != null)
            {
                if (!fixWfsUrlPath.StartsWith("/"))
                    fixWfsUrlPath = "/" + fixWfsUrlPath;
                FixWfsUrlPath = fixWfsUrlPath;
            }
        }

        /// <summary>
        /// Must complete before FeatureClassFieldsFromDescription and before GetFeatures is called
        /// with a bounding box, because it supplies FeatureTypeSchema and SpatialAttributeName.
        /// </summary>
        public async Task DescribeFeatureTypeTask(CancellationToken token)
        {
            string wfsUrl = CreateWfsUrl();
            OGC.DescribeFeatureType wfsRequest = new OGC.DescribeFeatureType()
            {
                TypeNames = new List<string>() { "dg:" + FeatureTypeName },
            };
            
            OgcWebResponse response = await OgcWeb.ExecuteHttpPostRequestAsync(wfsUrl, WeltaTo.OGCUtility.OGC.Serializer.Serialize(wfsRequest), Credential, token).ConfigureAwait(false);

            // The response is accepted only if its media type is exactly text/xml; the HTTP status
            // is not examined here, and any other media type, including another XML type, throws
            // with the response attached.
            if (response.ContentType == null || response.ContentType.MediaType != "text/xml")
                throw new OgcWebException("Result of WFS DescribeFeature request was not an XML document", response);

            XDocument wfsResult = null;
            try
            {
                wfsResult = XDocument.Load(response.MemoryStream);
            }
            catch (Exception)
            {
                // A body that fails to parse is reported as an OgcWebException carrying the
                // response, so the caller can inspect what the server sent.
                throw new OgcWebException("Result of WFS DescribeFeature could not be loaded as XML document", response);
            }

            List<string> attributes = GetGeometryAttributesOfFeature(wfsResult.Root);
            Console.WriteLine("Spatial attributes:  " + String.Join(" ", attributes));

            // The layer requires exactly one geometry property: zero or several both throw, and in
            // that case the schema and spatial attribute keep their previous values because they
            // are assigned only after these checks.
            if (attributes.Count == 0)
                throw new Exception("FeatureType \"" + FeatureType.Name + "\" has no spatial attribute in its schema");
            if (attributes.Count > 1)
                throw new Exception("FeatureType \"" + FeatureType.Name + "\" has multiple spatial attributes in its schema:  " + String.Join(" ", attributes));

            FeatureTypeSchema = wfsResult.Root;
            SpatialAttributeName = attributes[0];
        }

        /// <summary>
        /// Returns the root of the GetFeature response as one in-memory XML tree, unlike
        /// DownloadToFeatureClass, which streams the features.
        /// </summary>
        public async Task<XElement> GetFeatures(LatLonBoundingBox boundingBox, OGC.FilterClause featureFilter, CancellationToken token)
        {
            string wfsUrl = CreateWfsUrl();
            OGC.GetFeature wfsRequest = new OGC.GetFeature()
            {
                Query = new OGC.Query()
                {
                    TypeNames = "dg:" + FeatureTypeName,
                    SrsName = FeatureType.DefaultCRS,
                },
            };

            // A bounding box becomes an Intersects clause on the spatial attribute; the envelope
            // takes minimum and maximum longitude first, then minimum and maximum latitude, and is
            // labelled with the feature type's default CRS.
            OGC.FilterClause intersects = null;
            if (boundingBox != null)
            {
                intersects = new OGC.Intersects()
                {
                    ValueReference = "dg:" + SpatialAttributeName,
                    Envelope = new OGC.Envelope(boundingBox.MinLongitude, boundingBox.MaxLongitude, boundingBox.MinLatitude, boundingBox.MaxLatitude)
                    {
                        SrsName = FeatureType.DefaultCRS,
                    },
                };
            }

            // Three cases: with both a box and a filter, they are combined with And so a feature
            // must satisfy both; with only one, it is used alone; with neither, the query has no
            // filter and asks for all features.
            if (intersects != null && featureFilter != null)
            {
                wfsRequest.Query.Filter = new OGC.Filter()
                {
                    FilterClause = new OGC.And()
                    {
                        FilterClauses = new List<OGC.FilterClause>() { intersects, featureFilter },
                    },
                };
            }
            else if (intersects != null)
            {
                wfsRequest.Query.Filter = new OGC.Filter() { FilterClause = intersects };
            }
            else if (featureFilter != null)
            {
                wfsRequest.Query.Filter = new OGC.Filter() { FilterClause = featureFilter };
            }
            
            OgcWebResponse response = await OgcWeb.ExecuteHttpPostRequestAsync(wfsUrl, OGC.Serializer.Serialize(wfsRequest), Credential, token).ConfigureAwait(false);
            // Unlike DescribeFeatureTypeTask, this checks the HTTP status and does not check the
            // content type.
            if (!response.IsSuccessStatusCode)
                throw new OgcWebException("WFS GetFeature failed with status " + response.HttpStatus, response);

            XElement result = null;
            try
            {
                result = XDocument.Load(response.MemoryStream).Root;
            }
            catch (Exception e)
            {
                throw new OgcWebException("Exception calling WFS GetFeature", response, e);
            }
            return result;
        }
        
        /// <summary>
        /// Each element passed in should already be a complete transaction action; they are placed
        /// in order as children of one wfs:Transaction root.
        /// </summary>
        public async Task<object> ExecuteTransaction(IEnumerable<XElement> transactions, CancellationToken token)
        {
            string url = CreateWfsUrl();

            // The root declares the dg prefix so that action elements using dg-qualified names
            // serialize without their own declarations, and marks the request as WFS version
            // 2.0.0.
            XElement wfsTransaction = new XElement(OGC.Namespaces.WfsNs + "Transaction",
                new XAttribute(XNamespace.Xmlns + "dg", "http://www.weltato.com"),
                new XAttribute("service", "WFS"),
                new XAttribute("version", "2.0.0"),
                transactions);

            StringBuilder requestBuilder = new StringBuilder();
            // XElement.ToString writes no XML declaration, so the UTF-8 declaration is prepended
            // by hand.
            requestBuilder.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            requestBuilder.Append(wfsTransaction.ToString());

            return await OgcWeb.ExecuteOgcRequest(url, requestBuilder.ToString(), Credential, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Creates a new simple feature class named featureClassName, either inside featureDataset
        /// or directly in the workspace when no dataset is given, and then fills it from the
        /// server.
        /// </summary>
        public async Task<IFeatureClass> DownloadToFeatureClass(IFeatureWorkspace workspace, IFeatureDataset featureDataset, string featureClassName, OGC.Filter filter)
        {
            IFeatureClass featureClass = null;

            //  Create feature class

            if (Fields == null)
            {
                // Builds the fields on first use, which needs FeatureTypeSchema from
                // DescribeFeatureTypeTask; later calls reuse the same Fields.
                FeatureClassFieldsFromDescription();
            }

            IField shapeField = Utility.ShapeFieldFromFields(Fields);

            if (featureDataset != null)
            {
                // Make sure the feature dataset and the fields agree on a spatial reference
                IGeoDataset dataset = (IGeoDataset)featureDataset;
                // Spatial references are compared only by factory code; a mismatch throws before
                // any feature class is created.
                if (dataset.SpatialReference.FactoryCode != shapeField.GeometryDef.SpatialReference.FactoryCode)
                {
                    throw new Exception(String.Format("Spatial reference of target feature dataset ({0}) is different from spatial reference of WFS layer ({1}).",
                        dataset.SpatialReference.FactoryCode, shapeField.GeometryDef.SpatialReference.FactoryCode));
                }

                featureClass = featureDataset.CreateFeatureClass(featureClassName, Fields, null, null,
                    esriFeatureType.esriFTSimple, shapeField.Name, null);
            }
            else
            {
                featureClass = workspace.CreateFeatureClass(featureClassName, Fields, null, null,
                    esriFeatureType.esriFTSimple, shapeField.Name, null);
            }

            await DownloadToFeatureClass(featureClass, filter).ConfigureAwait(false);

            return featureClass;
        }

        /// <summary>
        /// Fills an existing feature class; the feature class's field names must match the WFS
        /// property local names (or their first 10 characters) for values to be copied.
        /// </summary>
        public async Task DownloadToFeatureClass(IFeatureClass featureClass, OGC.Filter filter)
        {
            if (featureClass == null)
                throw new ArgumentNullException("featureClass");

            string wfsUrl = CreateWfsUrl();
            OGC.GetFeature wfsRequest = new OGC.GetFeature()
            {
                Query = new OGC.Query()
                {
                    TypeNames = "dg:" + FeatureTypeName,
                    SrsName = FeatureType.DefaultCRS,
                    Filter = filter,
                },
            };

            // FindField yields -1 when the class has no GmlId field, and gml:id values are then
            // not stored.
            int gmlIdIndex = featureClass.Fields.FindField(GmlIdFieldName);

            // The request is sent directly with HttpClient and the body is read as a stream, so
            // each feature is converted as the XmlReader reaches it instead of after the whole
            // response is loaded.
            using (HttpClient httpClient = new HttpClient())
            {
                if (Credential != null)
                    httpClient.DefaultRequestHeaders.Authorization = OgcWeb.EncodeBasicAuthentication(Credential);

                HttpRequestMessage webRequest = new HttpRequestMessage(HttpMethod.Post, wfsUrl);
                MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(WeltaTo.OGCUtility.OGC.Serializer.Serialize(wfsRequest)));
                webRequest.Content = new StreamContent(stream);

                HttpResponseMessage webResponse = await httpClient.SendAsync(webRequest);
                // A non-success status throws HttpRequestException before any feature is created.
                webResponse.EnsureSuccessStatusCode();

                using (Stream webStream = await webResponse.Content.ReadAsStreamAsync())
                using (XmlReader reader = XmlReader.Create(webStream))
                {
                    // Walks every node of the response. A node that is a feature element (matching
                    // local name and namespace) is consumed whole; any other node is stepped over
                    // with Read, and the loop ends when Read reports end of document.
                    while (true)
                    {
                        if (reader.LocalName == FeatureTypeName && reader.NamespaceURI == FeatureTypeNamespace)
                        {
                            // ReadFrom consumes the entire feature element and leaves the reader
                            // on the node after it, so this branch must not call Read; the next
                            // loop pass tests that node, which keeps back-to-back features from
                            // being skipped.
                            XElement feature = (XElement)XNode.ReadFrom(reader);
                            Console.WriteLine("Read feature id=" + feature.Attribute(OGC.Namespaces.GmlNs + "id").Value);
                            IFeature arcFeature = featureClass.CreateFeature();
                            SetFeatureValues(arcFeature, feature);
                            var gmlIdAttribute = feature.Attribute(OGC.Namespaces.GmlNs + "id");
                            if (gmlIdAttribute != null && gmlIdIndex >= 0)
                            {
                                arcFeature.set_Value(gmlIdIndex, gmlIdAttribute.Value);
                            }
                            // Each feature is stored as soon as it is converted, so a failure
                            // partway through leaves the features already stored in the class.
                            arcFeature.Store();
                        }
                        else if (!reader.Read())
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the names of all xs:element declarations, at any depth of the schema, whose type
        /// carries the prefix bound to GML 3.2 at that element, e.g. an element named geom with
        /// type gml:MultiSurfacePropertyType adds "geom".
        /// </summary>
        public static List<string> GetGeometryAttributesOfFeature(XElement schema)
        {
            List<string> attributes = new List<string>();

            XNamespace xsNamespace = "http://www.w3.org/2001/XMLSchema";
            XNamespace gmlNamespace = "http://www.opengis.net/gml/3.2";

            // Loop through all the feature type elements of the DescribeFeatureType ....
            foreach (var featureTypeElement in schema.Descendants(xsNamespace + "element"))
            {
                var gmlTypeAttribute = featureTypeElement.Attribute("type");
                if (gmlTypeAttribute != null)
                {
                    // The prefix is looked up from the namespace declarations in scope for each
                    // element, so schemas that bind GML 3.2 to a prefix other than gml are still
                    // recognised.
                    string gmlPrefix = featureTypeElement.GetPrefixOfNamespace(gmlNamespace);
                    if (gmlTypeAttribute.Value.StartsWith(gmlPrefix + ":"))
                    {
                        var nameAttribute = featureTypeElement.Attribute("name");
                        if (nameAttribute != null)
                        {
                            attributes.Add(nameAttribute.Value);
                        }
                    }
                }
            }

            return attributes;
        }

        /// <summary>
        /// Derives the geodatabase schema from FeatureTypeSchema and the capabilities, setting
        /// SpatialReference, ShapeFieldName, GeometryType and finally Fields.
        /// </summary>
        public void FeatureClassFieldsFromDescription()
        {
            // Fields is assigned only at the very end, so a second call after success returns
            // immediately.
            if (Fields != null)
                return;

            int crsId = 0;
            bool featureTypeFound = false;
            // Finds the capabilities entry whose name equals the prefix bound to
            // FeatureTypeNamespace plus ":" plus FeatureTypeName; e.g. a namespace bound to "dg"
            // and name Parcels must match "dg:Parcels" with case-sensitive comparison. The first
            // match wins.
            foreach (OGC.FeatureType t in Capabilities.FeatureTypeList.FeatureTypes)
            {
                var xmlns = t.xmlns.ToArray();
                var prefixName = xmlns.FirstOrDefault(qn => qn.Namespace == FeatureTypeNamespace);
                if (prefixName != null)
                {
                    string adjustedTypeName = prefixName.Name + ":" + FeatureTypeName;
                    if (String.Compare(t.Name, adjustedTypeName) == 0)
                    {
                        featureTypeFound = true;
                        // ExtractEpsg must fill crsId from the default CRS; if it reports failure
                        // the method throws rather than building a spatial reference from the
                        // initial 0.
                        if (!OGC.URN.ExtractEpsg(t.DefaultCRS, ref crsId))
                        {
                            throw new Exception("Could not extract EPSG code from feature type \"" + FeatureTypeName + "\" default SRS:  " + t.DefaultCRS);
                        }
                        break;
                    }
                }
            }

            if (!featureTypeFound)
                throw new Exception("Could not find feature type \"" + FeatureTypeName + "\" in capabilities.");

            SpatialReference = Utility.CreateSpatialReferenceBySRID(crsId);

            Dictionary<string, esriFieldType> fieldProperties = new Dictionary<string, esriFieldType>();
            Dictionary<string, bool> nillableProperties = new Dictionary<string, bool>();

            // Only the first complexType in the schema is read, and every element declaration
            // nested inside it becomes a candidate field.
            var complexTypeElement = FeatureTypeSchema.Descendants(OGC.Namespaces.XsdNs + "complexType").FirstOrDefault();
            if (complexTypeElement == null)
                throw new Exception("Schema element has no complexType child element");
            foreach (var e in complexTypeElement.Descendants(OGC.Namespaces.XsdNs + "element"))
            {
                var nameAttribute = e.Attribute("name");
                var typeAttribute = e.Attribute("type");
                // Declarations without both a name and a type are skipped entirely, including from
                // the nillable table.
                if (nameAttribute == null || typeAttribute == null)
                    continue;

                var nillableAttribute = e.Attribute("nillable");
                // Nillable is true only when the attribute is present and equals "true" ignoring
                // case; a missing attribute or "false" makes the field non-nullable.
                bool nillable = nillableAttribute != null && String.Compare(nillableAttribute.Value, "true", ignoreCase: true) == 0;
                nillableProperties[nameAttribute.Value] = nillable;

                string name = null;
                // The type is tried first as an xsd type and then as a GML type; a type under any
                // other prefix throws. An xsd type not in xsdTypeMapping is silently left out, so
                // only mapped types become fields.
                if (StripPrefixFromName(e, typeAttribute, OGC.Namespaces.XsdNs, ref name))
                {
                    esriFieldType fieldType;
                    if (xsdTypeMapping.TryGetValue(name, out fieldType))
                    {
                        fieldProperties[nameAttribute.Value] = fieldType;
                    }
                }
                else if (StripPrefixFromName(e, typeAttribute, OGC.Namespaces.GmlNs, ref name))
                {
                    // A second GML-typed element throws because ShapeFieldName is already set by
                    // the first.
                    if (ShapeFieldName != null)
                        throw new Exception("Multiple attribues of GML data type exist.  Expect exactly one.");

                    esriGeometryType attributeGeomType;
                    if (!gmlTypeMapping.TryGetValue(name, out attributeGeomType))
                        throw new Exception("Could not determine spatial type of attribute \"" + nameAttribute.Value + "\" of type " + name);

                    fieldProperties[nameAttribute.Value] = esriFieldType.esriFieldTypeGeometry;

                    ShapeFieldName = nameAttribute.Value;
                    GeometryType = attributeGeomType;
                }
                else
                {
                    throw new Exception("Attribute \"" + nameAttribute.Value + "\" has unsupported data type \"" + typeAttribute.Value + "\"");
                }
            }
            // At least one geometry property is required, so schemas with only plain attributes
            // are rejected here.
            if (!fieldProperties.Any(a => a.Value == esriFieldType.esriFieldTypeGeometry))
                throw new Exception("Could not find attribute in feature of geometry type");

            IFields arcFields = new FieldsClass();
            IFieldsEdit arcFieldsEdit = (IFieldsEdit)arcFields;
            {
                // The object id and GmlId fields are added before the schema-derived fields, so
                // they always occupy the first two positions.
                IField objectIdField = new FieldClass();
                {
                    IFieldEdit arcFieldEdit = (IFieldEdit)objectIdField;
                    arcFieldEdit.Name_2 = ObjectIdFieldName;
                    arcFieldEdit.Type_2 = esriFieldType.esriFieldTypeOID;
                    arcFieldsEdit.AddField(objectIdField);
                }

                IField guidField = new FieldClass();
                {
                    IFieldEdit guidFieldEdit = (IFieldEdit)guidField;
                    guidFieldEdit.Name_2 = GmlIdFieldName;
                    guidFieldEdit.Type_2 = esriFieldType.esriFieldTypeString;
                    guidFieldEdit.Length_2 = 64;
                    arcFieldsEdit.AddField(guidField);
                }

                // Add the other fields
                foreach (KeyValuePair<string, esriFieldType> p in fieldProperties)
                {
                    IField arcField = new FieldClass();
                    IFieldEdit arcFieldEdit = (IFieldEdit)arcField;
                    {
                        arcFieldEdit.Name_2 = p.Key;
                        arcFieldEdit.Type_2 = p.Value;
                        if (p.Value == esriFieldType.esriFieldTypeGeometry)
                        {
                            IGeometryDefEdit arcGeomDefEdit = new GeometryDefClass();
                            arcGeomDefEdit.GeometryType_2 = GeometryType;
                            arcGeomDefEdit.SpatialReference_2 = SpatialReference;
                            arcFieldEdit.GeometryDef_2 = (IGeometryDef)arcGeomDefEdit;
                        }
                        else
                        {
                            // Every key of fieldProperties also received a nillable entry earlier
                            // in the same loop pass, so this lookup cannot miss.
                            bool nillable = nillableProperties[p.Key];
                            if (nillable)
                            {
                                arcFieldEdit.IsNullable_2 = true;
                                arcFieldEdit.DefaultValue_2 = null;
                            }
                            if (p.Value == esriFieldType.esriFieldTypeString)
                            {
                                // Every string field gets a fixed length of 255, whatever the
                                // schema says.
                                arcFieldEdit.Length_2 = 255;
                            }
                        }
                    }
                    arcFieldsEdit.AddField(arcField);
                }
            }

            Fields = arcFields;
        }

        /// <summary>
        /// Returns true and sets name to the part after "prefix:" when the type value starts with
        /// the prefix that e has in scope for ns, comparing case-insensitively; e.g. with xs bound
        /// to the schema namespace, "xs:double" yields "double". On false, name is left unchanged.
        /// </summary>
        public static bool StripPrefixFromName(XElement e, XAttribute typeAtt, XNamespace ns, ref string name)
        {
            string prefix = e.GetPrefixOfNamespace(ns);
            if (typeAtt.Value.StartsWith(prefix + ":", true, null))
            {
                name = typeAtt.Value.Substring((prefix + ":").Length);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Copies one WFS feature element into an ArcGIS feature: each child element is matched to
        /// a field by local name, GML content becomes the shape and other text goes through
        /// SetFieldFromString. The gml:id attribute is not handled here.
        /// </summary>
        public static void SetFeatureValues(IFeature arcFeature, XElement wfsFeature)
        {
            GML gml = new GML();

            IField arcGeomField = null;

            // The first geometry field of the class supplies the spatial reference given to the
            // shape.
            for (int i = 0; i < arcFeature.Fields.FieldCount; ++i)
            {
                IField field = arcFeature.Fields.get_Field(i);
                if (field.Type == esriFieldType.esriFieldTypeGeometry)
                {
                    arcGeomField = field;
                    break;
                }
            }

            foreach (XElement attribute in wfsFeature.Elements())
            {
                string attributeName = attribute.Name.LocalName;

                int index = arcFeature.Fields.FindField(attributeName);
                // When no field has the full name, the first 10 characters are tried, e.g. a
                // property named constructionYear matches a field named constructi. If neither is
                // found, the property is logged and skipped.
                if (index == -1)
                {
                    // Probably deals with truncated field names
                    if (attributeName.Length > 10)
                    {
                        string truncatedName = attributeName.Substring(0, 10);
                        index = arcFeature.Fields.FindField(truncatedName);
                    }
                    if (index == -1)
                    {
                        logger.Error("WFS layer attribute " + attributeName + " not in feature class");
                        continue;
                    }
                }

                // A property counts as spatial if any element beneath it is in the GML 3.2
                // namespace; its first child element is taken as the geometry.
                bool isSpatialAttribute = attribute.Descendants().Any(e => e.Name.Namespace == "http://www.opengis.net/gml/3.2");
                if (isSpatialAttribute)
                {
                    XElement geomXml = attribute.Elements().First();

                    IGeometry geom = gml.GmlToGeometry(geomXml);

                    ITopologicalOperator op = (ITopologicalOperator)geom;
                    // The geometry is simplified before being assigned as the feature's shape.
                    op.Simplify();

                    // The converted geometry is labelled with the spatial reference of the class's
                    // geometry field, without any projection.
                    geom.SpatialReference = arcGeomField.GeometryDef.SpatialReference;
                    arcFeature.Shape = geom;
                }
                else
                {
                    var field = arcFeature.Fields.get_Field(index);
                    if (!SetFieldFromString(arcFeature, index, field.Type, attribute.Value))
                    {
                        logger.Error("WFS layer attribute " + attributeName + " value " + attribute.Value + " could not be set");
                    }
                }
            }
        }

        /// <summary>
        /// Parses s according to the field type and sets it on the feature; returns false, leaving
        /// the field untouched, when parsing fails or the type is not handled. Numbers and dates
        /// use the invariant culture, so "3.5" parses as a decimal and "3,5" does not.
        /// </summary>
        private static bool SetFieldFromString(IFeature feature, int index, esriFieldType fieldType, String s)
        {
            if (fieldType == esriFieldType.esriFieldTypeString)
            {
                feature.set_Value(index, s);
                return true;
            }
            else if (fieldType == esriFieldType.esriFieldTypeInteger)
            {
                int v;
                // Integer fields are parsed as 32-bit values, so xsd long text beyond that range
                // returns false and is logged by the caller.
                if (Int32.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v))
                {
                    feature.set_Value(index, v);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else if (fieldType == esriFieldType.esriFieldTypeSmallInteger)
            {
                // xsd:boolean is stored as a small integer
                bool b;
                // A boolean is first rewritten to "1" or "0", e.g. "true" becomes 1; numeric text
                // such as "1" is left for the Int16 parse, which also rejects values outside the
                // 16-bit range.
                if (Boolean.TryParse(s, out b))
                    s = b ? "1" : "0";
                short v;
                if (Int16.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v))
                {
                    feature.set_Value(index, v);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else if (fieldType == esriFieldType.esriFieldTypeSingle)
            {
                float v;
                if (Single.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v))
                {
                    feature.set_Value(index, v);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else if (fieldType == esriFieldType.esriFieldTypeDouble)
            {
                double v;
                if (Double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v))
                {
                    feature.set_Value(index, v);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else if (fieldType == esriFieldType.esriFieldTypeDate)
            {
                DateTime v;
                if (DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out v))
                {
                    feature.set_Value(index, v);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // Any other field type, such as object id or geometry, returns false so the caller
                // logs the value as not set.
                return false;
            }
        }

        /// <summary>
        /// Returns the HTTP GET endpoint declared for the named operation in the capabilities; only
        /// the first DCP entry of that operation is consulted.
        /// </summary>
        public OGC.RequestMethod GetMethodGetUrl(string methodName)
        {
            var operation = Capabilities.OperationsMetadata.FirstOrDefault(om => om.Name == methodName);
            if (operation == null)
                throw new Exception("OperationsMetadata contains no operation named \"" + methodName + "\"");
            var getMethod = operation.DCP.Select(dcp => dcp.HTTP.Get).FirstOrDefault();
            if (getMethod == null)
                throw new Exception("Operation GetFeature has no DCP HTTP Get");

            return getMethod;
        }

        private string CreateWfsUrl()
        {
            // The DescribeFeatureType GET endpoint serves as the base URL for every request of
            // this class, including the POSTed GetFeature and Transaction requests.
            OGC.RequestMethod getMethod = GetMethodGetUrl("DescribeFeatureType");
            string wfsUrl = getMethod.href;

            if (FixWfsUrlPath != null)
            {
                Uri uri = new Uri(getMethod.href);
                // Keeps scheme, host, port and query of the advertised URL and swaps only the
                // path, e.g. path /a/b with query ?x=1 and FixWfsUrlPath /wfs becomes /wfs?x=1 on
                // the same host.
                wfsUrl = uri.Scheme + Uri.SchemeDelimiter + uri.Authority + FixWfsUrlPath + uri.Query;
            }

            // Sets the service and version query parameters on the URL, version taken from the
            // capabilities' service identification.
            return OgcUtility.UriSetQueryParameter(wfsUrl, new string[] { "service", "version" }, new string[] { "WFS", Capabilities.ServiceIdentification.ServiceTypeVersion });
        }
    }
}
