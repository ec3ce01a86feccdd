// Stands in for the imagery service's WFS 2.0 (/catalogservice/wfsaccess): GetCapabilities (GET),
// DescribeFeatureType for dg:InclusionArea, GetFeature with fes:Intersects (gml:Envelope, "lat lon"
// corners), PropertyIsEqualTo, ResourceId, And/Or/Not and maxFeatures/count, and Transaction
// (insert, update, delete of inclusion areas, kept in memory). Errors answer ows:ExceptionReport.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace ImageryServices
{
    /// <summary>An OGC error, answered as ows:ExceptionReport.</summary>
    public class OgcException : Exception
    {
        public readonly int Status;
        public readonly string Code, Locator;

        public OgcException(int status, string code, string locator, string message) : base(message)
        {
            Status = status;
            Code = code;
            Locator = locator;
        }
    }

    public partial class ImageryServer
    {
        public static readonly XNamespace WfsNs = "http://www.opengis.net/wfs/2.0", OwsNs = "http://www.opengis.net/ows/1.1",
            FesNs = "http://www.opengis.net/fes/2.0", GmlNs = "http://www.opengis.net/gml/3.2", XlinkNs = "http://www.w3.org/1999/xlink",
            XsdNs = "http://www.w3.org/2001/XMLSchema", XsiNs = "http://www.w3.org/2001/XMLSchema-instance", DgNs = "http://www.weltato.com";

        public const string DefaultCrs = "urn:ogc:def:crs:EPSG::4326";

        /// <summary>The inclusion-area properties (DescribeFeatureType) in order; the first is the geometry.</summary>
        public static readonly string[][] InclusionAreaSchema =
        {
            new[] { "geometry", "gml:MultiSurfacePropertyType" },
            new[] { "connect_id", "xsd:string" },
            new[] { "project_id", "xsd:string" },
            new[] { "name", "xsd:string" },
            new[] { "create_date", "xsd:dateTime" },
            new[] { "modify_date", "xsd:dateTime" },
        };

        /// <summary>A feature type as the capabilities list it.</summary>
        class FeatureTypeInfo
        {
            public string Prefix, Name, Title, Geometry;
        }

        static List<FeatureTypeInfo> FeatureTypes(Account a)
        {
            var types = new List<FeatureTypeInfo> { new FeatureTypeInfo { Prefix = "WeltaTo", Name = "FinishedFeature", Title = "Finished Feature", Geometry = "geometry" } };
            if (a.Rpm) types.Add(new FeatureTypeInfo { Prefix = "WeltaTo", Name = "RPMChangePolygons", Title = "RPM Change Polygons", Geometry = "Shape" });
            if (a.InclusionAreas) types.Add(new FeatureTypeInfo { Prefix = "dg", Name = "InclusionArea", Title = "Inclusion Area", Geometry = "geometry" });
            return types;
        }

        static FeatureTypeInfo LookupType(Account a, string qualifiedName, string locator)
        {
            var t = FeatureTypes(a).FirstOrDefault(ft => string.Equals(ft.Name, LocalPart(qualifiedName), StringComparison.OrdinalIgnoreCase));
            if (t == null)
                throw new OgcException(400, "InvalidParameterValue", locator, "Feature type " + qualifiedName + " is not available to this account");
            return t;
        }

        static string LocalPart(string name)
        {
            name = (name ?? "").Trim();
            return name.Substring(name.IndexOf(':') + 1);
        }

        /// <summary>The EPSG code at the end of a CRS name (EPSG:4326, urn:ogc:def:crs:EPSG::4326, .../EPSG/0/4326).</summary>
        static void RequireWgs84(string srsName, string locator)
        {
            if (srsName == null) return;
            string code = srsName.Substring(srsName.LastIndexOfAny(new[] { ':', '/' }) + 1);
            if (code != "4326" || srsName.IndexOf("epsg", StringComparison.OrdinalIgnoreCase) < 0)
                throw new OgcException(400, "InvalidParameterValue", locator, "Only EPSG:4326 is served, not " + srsName);
        }

        /// <summary>The account of the ConnectId parameter of a WFS or WMTS request; an OgcException when it is unknown or not authorized.</summary>
        Account OgcAccount(Exchange x)
        {
            var account = FindAccount(x.Query["ConnectId"]);
            if (account == null)
                throw new OgcException(400, "InvalidParameterValue", "ConnectId", "Unknown or missing connect id");
            if (!Authorized(account, x.Request))
            {
                x.Challenge();
                throw new OgcException(401, "NoApplicableCode", "Authorization", "Basic credentials of this account are required");
            }
            return account;
        }

        void Wfs(Exchange x)
        {
            try
            {
                var account = OgcAccount(x);
                // Over GET, only GetCapabilities and DescribeFeatureType are answered here. WFS
                // 2.0 also defines a key-value GET encoding for GetFeature.
                if (x.Request.HttpMethod == "GET")
                {
                    string service = x.Query["SERVICE"];
                    if (service != null && !service.Equals("WFS", StringComparison.OrdinalIgnoreCase))
                        throw new OgcException(400, "InvalidParameterValue", "service", "This endpoint serves WFS");
                    string request = x.Query["REQUEST"] ?? "";
                    if (request.Equals("GetCapabilities", StringComparison.OrdinalIgnoreCase))
                        x.SendXml(200, WfsCapabilities(x, account));
                    else if (request.Equals("DescribeFeatureType", StringComparison.OrdinalIgnoreCase))
                        DescribeFeatureType(x, account, (x.Query["TYPENAMES"] ?? x.Query["TYPENAME"] ?? "").Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries));
                    else
                        throw new OgcException(400, request.Length == 0 ? "MissingParameterValue" : "OperationNotSupported", "request",
                            "GET serves GetCapabilities and DescribeFeatureType; send GetFeature and Transaction as POST");
                    return;
                }

                XElement root;
                try { root = XDocument.Parse(x.Body).Root; }
                catch (Exception e) { throw new OgcException(400, "OperationParsingFailed", null, "The request body is not XML: " + e.Message); }
                if (root.Name == WfsNs + "GetCapabilities") x.SendXml(200, WfsCapabilities(x, account));
                else if (root.Name == WfsNs + "DescribeFeatureType") DescribeFeatureType(x, account, root.Elements(WfsNs + "TypeName").Select(e => e.Value).ToArray());
                else if (root.Name == WfsNs + "GetFeature") GetFeature(x, account, root);
                else if (root.Name == WfsNs + "Transaction") Transaction(x, account, root);
                else throw new OgcException(400, "OperationNotSupported", root.Name.LocalName, "Operation " + root.Name + " is not served");
            }
            catch (OgcException e)
            {
                x.SendXml(e.Status, ExceptionReport(e));
            }
        }

        static XElement ExceptionReport(OgcException e)
        {
            return new XElement(OwsNs + "ExceptionReport", new XAttribute(XNamespace.Xmlns + "ows", OwsNs), new XAttribute("version", "2.0.0"),
                new XElement(OwsNs + "Exception", new XAttribute("exceptionCode", e.Code), e.Locator == null ? null : new XAttribute("locator", e.Locator),
                    new XElement(OwsNs + "ExceptionText", e.Message)));
        }

        XElement WfsCapabilities(Exchange x, Account a)
        {
            string href = x.BaseUrl + WfsPath + "?ConnectId=" + a.ConnectId;
            Func<string, XElement> operation = name => new XElement(OwsNs + "Operation", new XAttribute("name", name),
                new XElement(OwsNs + "DCP", new XElement(OwsNs + "HTTP",
                    new XElement(OwsNs + "Get", new XAttribute(XlinkNs + "href", href)),
                    new XElement(OwsNs + "Post", new XAttribute(XlinkNs + "href", href)))));
            List<Feature> features;
            lock (sync) features = Data.Features;
            return new XElement(WfsNs + "WFS_Capabilities", new XAttribute("version", "2.0.0"),
                new XAttribute(XNamespace.Xmlns + "wfs", WfsNs), new XAttribute(XNamespace.Xmlns + "ows", OwsNs),
                new XAttribute(XNamespace.Xmlns + "xlink", XlinkNs), new XAttribute(XNamespace.Xmlns + "gml", GmlNs), new XAttribute(XNamespace.Xmlns + "fes", FesNs),
                new XElement(OwsNs + "ServiceIdentification",
                    new XElement(OwsNs + "Title", "Imagery catalog (stand-in)"),
                    new XElement(OwsNs + "Abstract", "Catalog of images, RPM change polygons and inclusion areas for account " + a.Name),
                    new XElement(OwsNs + "ServiceType", "WFS"),
                    new XElement(OwsNs + "ServiceTypeVersion", "2.0.0"),
                    new XElement(OwsNs + "Fees", "NONE"),
                    new XElement(OwsNs + "AccessConstraints", "NONE")),
                new XElement(OwsNs + "ServiceProvider", new XElement(OwsNs + "ProviderName", "WeltaTo")),
                new XElement(OwsNs + "OperationsMetadata",
                    operation("GetCapabilities"), operation("DescribeFeatureType"), operation("GetFeature"),
                    a.InclusionAreas ? operation("Transaction") : null),
                new XElement(WfsNs + "FeatureTypeList",
                    FeatureTypes(a).Select(t => new XElement(WfsNs + "FeatureType",
                        // each feature type declares its own prefix (the add-in reads it per feature type)
                        new XAttribute(XNamespace.Xmlns + t.Prefix, DgNs),
                        new XElement(WfsNs + "Name", t.Prefix + ":" + t.Name),
                        new XElement(WfsNs + "Title", t.Title),
                        new XElement(WfsNs + "DefaultCRS", DefaultCrs),
                        BoundingBox(features.Where(f => f.Type == t.Name && (t.Name != "InclusionArea" || f.Get("connect_id") == a.ConnectId)))))));
        }

        static XElement BoundingBox(IEnumerable<Feature> features)
        {
            var lats = features.SelectMany(f => f.Polygons.SelectMany(p => p.SelectMany(r => r.Where((v, i) => i % 2 == 0)))).ToList();
            var lons = features.SelectMany(f => f.Polygons.SelectMany(p => p.SelectMany(r => r.Where((v, i) => i % 2 == 1)))).ToList();
            Func<double, string> s = v => v.ToString("R", ServiceData.Inv);
            return new XElement(OwsNs + "WGS84BoundingBox",
                new XElement(OwsNs + "LowerCorner", lats.Count == 0 ? "-180 -90" : s(lons.Min()) + " " + s(lats.Min())),
                new XElement(OwsNs + "UpperCorner", lats.Count == 0 ? "180 90" : s(lons.Max()) + " " + s(lats.Max())));
        }

        void DescribeFeatureType(Exchange x, Account a, string[] typeNames)
        {
            // Only dg:InclusionArea is described here, and an empty type list falls back to it. In
            // WFS 2.0, a DescribeFeatureType with no type names describes every advertised feature
            // type, and any advertised type may be named.
            if (typeNames.Length == 0) typeNames = new[] { "dg:InclusionArea" };
            foreach (var name in typeNames)
                if (LookupType(a, name, "typeName").Name != "InclusionArea")
                    throw new OgcException(400, "InvalidParameterValue", "typeName", "DescribeFeatureType is served for dg:InclusionArea only");
            x.SendXml(200, new XElement(XsdNs + "schema",
                new XAttribute(XNamespace.Xmlns + "xsd", XsdNs), new XAttribute(XNamespace.Xmlns + "gml", GmlNs), new XAttribute(XNamespace.Xmlns + "dg", DgNs),
                new XAttribute("targetNamespace", DgNs), new XAttribute("elementFormDefault", "qualified"), new XAttribute("version", "1.0"),
                new XElement(XsdNs + "import", new XAttribute("namespace", GmlNs), new XAttribute("schemaLocation", "http://schemas.opengis.net/gml/3.2.1/gml.xsd")),
                new XElement(XsdNs + "complexType", new XAttribute("name", "InclusionAreaType"),
                    new XElement(XsdNs + "complexContent",
                        new XElement(XsdNs + "extension", new XAttribute("base", "gml:AbstractFeatureType"),
                            new XElement(XsdNs + "sequence", InclusionAreaSchema.Select(p => new XElement(XsdNs + "element",
                                new XAttribute("maxOccurs", "1"), new XAttribute("minOccurs", "0"), new XAttribute("name", p[0]),
                                new XAttribute("nillable", "true"), new XAttribute("type", p[1]))))))),
                new XElement(XsdNs + "element", new XAttribute("name", "InclusionArea"), new XAttribute("substitutionGroup", "gml:AbstractFeature"),
                    new XAttribute("type", "dg:InclusionAreaType"))),
                "text/xml; subtype=gml/3.2");
        }

        void GetFeature(Exchange x, Account a, XElement root)
        {
            // count is the WFS 2.0 attribute. maxFeatures, which comes from WFS 1.x, is also
            // accepted here, and a missing or zero value returns every match.
            int max = (int?)root.Attribute("count") ?? (int?)root.Attribute("maxFeatures") ?? 0;
            string profile = x.Query["featureProfile"] ?? "Default_Profile";
            string mosaicText = x.Query["mosaicIdentifier"];
            Guid mosaic = Guid.Empty;
            if (mosaicText != null && (!Guid.TryParse(mosaicText, out mosaic) || !Data.Mosaics.Any(m => m.Id == mosaic)))
                throw new OgcException(400, "InvalidParameterValue", "mosaicIdentifier", "Unknown mosaic " + mosaicText);

            var queries = root.Elements(WfsNs + "Query").ToList();
            if (queries.Count == 0)
                throw new OgcException(400, "MissingParameterValue", "Query", "GetFeature needs a wfs:Query");
            List<Feature> features;
            lock (sync) features = Data.Features;
            var found = new List<Feature>();
            string prefix = null, srsName = null;
            foreach (var query in queries)
            {
                srsName = srsName ?? (string)query.Attribute("srsName");
                RequireWgs84((string)query.Attribute("srsName"), "srsName");
                var filter = query.Element(FesNs + "Filter");
                foreach (var typeName in ((string)query.Attribute("typeNames") ?? (string)query.Attribute("typeName") ?? "").Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var type = LookupType(a, typeName, "typeNames");
                    prefix = prefix ?? (typeName.Contains(":") ? typeName.Substring(0, typeName.IndexOf(':')) : type.Prefix);
                    foreach (var f in features.Where(f => f.Type == type.Name))
                    {
                        if (type.Name == "InclusionArea" && f.Get("connect_id") != a.ConnectId) continue;
                        if (type.Name == "FinishedFeature")
                        {
                            if (f.Profiles != null && !f.Profiles.Contains(profile, StringComparer.OrdinalIgnoreCase)) continue;
                            if (mosaicText != null && (f.Mosaics == null || !f.Mosaics.Any(m => Guid.Parse(m) == mosaic))) continue;
                        }
                        if (filter == null || MatchesFilter(f, filter, type)) found.Add(f);
                    }
                }
            }
            if (prefix == null)
                throw new OgcException(400, "MissingParameterValue", "typeNames", "wfs:Query needs typeNames");
            var returned = max > 0 ? found.Take(max).ToList() : found;
            srsName = srsName ?? DefaultCrs;
            x.SendXml(200, new XElement(WfsNs + "FeatureCollection",
                new XAttribute(XNamespace.Xmlns + "wfs", WfsNs), new XAttribute(XNamespace.Xmlns + "gml", GmlNs), new XAttribute(XNamespace.Xmlns + prefix, DgNs),
                new XAttribute("timeStamp", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ")),
                new XAttribute("numberMatched", found.Count), new XAttribute("numberReturned", returned.Count),
                returned.Select(f => new XElement(WfsNs + "member", FeatureElement(f, srsName)))),
                "text/xml; subtype=gml/3.2");
        }

        static XElement FeatureElement(Feature f, string srsName)
        {
            var element = new XElement(DgNs + f.Type, new XAttribute(GmlNs + "id", f.GmlId),
                new XElement(DgNs + (f.Type == "RPMChangePolygons" ? "Shape" : "geometry"),
                    new XElement(GmlNs + "MultiSurface", new XAttribute("srsName", srsName),
                        f.Polygons.Select(p => new XElement(GmlNs + "surfaceMember", new XElement(GmlNs + "Polygon",
                            p.Select((ring, i) => new XElement(GmlNs + (i == 0 ? "exterior" : "interior"),
                                new XElement(GmlNs + "LinearRing", new XElement(GmlNs + "posList", ServiceData.FormatPosList(ring)))))))))));
            if (f.Type == "InclusionArea")
                element.Add(InclusionAreaSchema.Skip(1).Where(p => f.Get(p[0]) != null).Select(p => new XElement(DgNs + p[0], f.Get(p[0]))));
            else
                element.Add(f.Properties.Select(p => new XElement(DgNs + p.Key, p.Value)));
            return element;
        }

        bool MatchesFilter(Feature f, XElement filter, FeatureTypeInfo type)
        {
            var clauses = filter.Elements().ToList();
            if (clauses.Count > 0 && clauses.All(c => c.Name == FesNs + "ResourceId"))
                return clauses.Any(c => (string)c.Attribute("rid") == f.GmlId);
            if (clauses.Count != 1)
                throw new OgcException(400, "OperationParsingFailed", "Filter", "fes:Filter needs exactly one operator");
            return Matches(f, clauses[0], type);
        }

        bool Matches(Feature f, XElement clause, FeatureTypeInfo type)
        {
            string valueReference = LocalPart((string)clause.Element(FesNs + "ValueReference"));
            // Only And, Or, Not, ResourceId, Intersects and PropertyIsEqualTo are evaluated here,
            // and every other operator gives an OperationParsingFailed report. FES 2.0 defines
            // many more, such as the other comparison operators, PropertyIsLike, BBOX and the
            // temporal operators.
            switch (clause.Name == FesNs + clause.Name.LocalName ? clause.Name.LocalName : "")
            {
                case "And": return clause.Elements().All(c => Matches(f, c, type));
                case "Or": return clause.Elements().Any(c => Matches(f, c, type));
                case "Not": return !Matches(f, clause.Elements().Single(), type);
                case "ResourceId": return (string)clause.Attribute("rid") == f.GmlId;
                case "Intersects":
                    if (valueReference != "" && valueReference != type.Geometry)
                        throw new OgcException(400, "InvalidParameterValue", "ValueReference", valueReference + " is not the geometry of " + type.Name + " (" + type.Geometry + ")");
                    // Intersects takes only a gml:Envelope operand here. FES 2.0 lets a spatial
                    // operator take any GML geometry, such as a gml:Polygon.
                    var envelope = clause.Element(GmlNs + "Envelope");
                    if (envelope == null)
                        throw new OgcException(400, "OperationParsingFailed", "Intersects", "fes:Intersects is served with a gml:Envelope only");
                    RequireWgs84((string)envelope.Attribute("srsName"), "srsName");
                    double[] lower = Corner(envelope, "lowerCorner"), upper = Corner(envelope, "upperCorner");
                    return f.Intersects(lower[0], lower[1], upper[0], upper[1]);
                case "PropertyIsEqualTo":
                    if (type.Name == "InclusionArea" && !InclusionAreaSchema.Skip(1).Any(p => p[0] == valueReference))
                        throw new OgcException(400, "InvalidParameterValue", "ValueReference", valueReference + " is not a property of " + type.Name);
                    var matchCase = clause.Attributes().FirstOrDefault(at => at.Name.LocalName == "matchCase");
                    string value = f.Get(valueReference), literal = (string)clause.Element(FesNs + "Literal");
                    return value != null && string.Equals(value, literal, matchCase == null || (bool)matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
                default:
                    throw new OgcException(400, "OperationParsingFailed", "Filter", "Filter operator " + clause.Name + " is not served");
            }
        }

        static double[] Corner(XElement envelope, string name)
        {
            try
            {
                var values = ((string)envelope.Element(GmlNs + name)).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(s => double.Parse(s, ServiceData.Inv)).ToArray();
                if (values.Length == 2) return values;
            }
            catch (Exception) { }
            throw new OgcException(400, "OperationParsingFailed", name, "gml:" + name + " must be \"lat lon\"");
        }

        void Transaction(Exchange x, Account a, XElement root)
        {
            var inserted = new List<KeyValuePair<string, string>>();
            var updated = new List<string>();
            int deleted = 0;
            lock (sync)
            {
                // copy on write: readers keep the list they took
                var working = new List<Feature>(Data.Features);
                Func<string, int> find = rid =>
                {
                    int i = working.FindIndex(f => f.Type == "InclusionArea" && f.GmlId == rid && f.Get("connect_id") == a.ConnectId);
                    if (i < 0) throw new OgcException(400, "InvalidParameterValue", "ResourceId", "No inclusion area " + rid);
                    return i;
                };
                foreach (var action in root.Elements())
                {
                    // Only Insert, Update and Delete are carried out here, so totalReplaced is
                    // always 0. WFS 2.0 also defines the Replace and Native actions, which here
                    // end the transaction with OperationNotSupported.
                    string kind = action.Name.Namespace == WfsNs ? action.Name.LocalName : "";
                    if (kind == "Insert")
                    {
                        foreach (var element in action.Elements())
                        {
                            if (element.Name != DgNs + "InclusionArea")
                                throw new OgcException(400, "InvalidParameterValue", "Insert", "Only dg:InclusionArea features can be inserted, not " + element.Name);
                            LookupType(a, "InclusionArea", "Insert");
                            var f = new Feature { Type = "InclusionArea", GmlId = Data.NewInclusionAreaId() };
                            foreach (var property in element.Elements())
                                SetProperty(f, property.Name.LocalName, property);
                            if (f.Get("connect_id") == null) f.Set("connect_id", a.ConnectId);
                            if (f.Get("connect_id") != a.ConnectId)
                                throw new OgcException(400, "InvalidParameterValue", "connect_id", "An inclusion area must carry the connect id of the request");
                            if (f.Polygons.Count == 0)
                                throw new OgcException(400, "InvalidParameterValue", "geometry", "An inclusion area needs a geometry");
                            working.Add(f);
                            inserted.Add(new KeyValuePair<string, string>((string)action.Attribute("handle"), f.GmlId));
                        }
                    }
                    else if (kind == "Update" || kind == "Delete")
                    {
                        LookupType(a, (string)action.Attribute("typeName") ?? (string)action.Attribute("typeNames"), "typeName");
                        var filter = action.Element(FesNs + "Filter");
                        // Update and Delete accept only fes:ResourceId filters here, whereas WFS
                        // 2.0 lets them select features with any fes:Filter.
                        var rids = filter == null ? new List<string>() : filter.Elements().Select(e => e.Name == FesNs + "ResourceId" ? (string)e.Attribute("rid") : null).ToList();
                        if (rids.Count == 0 || rids.Contains(null))
                            throw new OgcException(400, "OperationNotSupported", kind, kind + " is served with fes:ResourceId filters only");
                        foreach (var rid in rids)
                        {
                            int i = find(rid);
                            if (kind == "Delete")
                            {
                                working.RemoveAt(i);
                                deleted++;
                                continue;
                            }
                            var f = working[i].Clone();
                            foreach (var property in action.Elements(WfsNs + "Property"))
                                SetProperty(f, LocalPart((string)property.Element(WfsNs + "ValueReference")), property.Element(WfsNs + "Value"));
                            if (f.Polygons.Count == 0)
                                throw new OgcException(400, "InvalidParameterValue", "geometry", "An inclusion area needs a geometry");
                            working[i] = f;
                            updated.Add(rid);
                        }
                    }
                    else
                        throw new OgcException(400, "OperationNotSupported", action.Name.LocalName, "Transaction action " + action.Name + " is not served");
                }
                Data.Features = working;
            }

            Func<string, string, XElement> result = (handle, rid) => new XElement(WfsNs + "Feature", handle == null ? null : new XAttribute("handle", handle),
                new XElement(FesNs + "ResourceId", new XAttribute("rid", rid)));
            x.SendXml(200, new XElement(WfsNs + "TransactionResponse", new XAttribute("version", "2.0.0"),
                new XAttribute(XNamespace.Xmlns + "wfs", WfsNs), new XAttribute(XNamespace.Xmlns + "fes", FesNs),
                new XElement(WfsNs + "TransactionSummary",
                    new XElement(WfsNs + "totalInserted", inserted.Count),
                    new XElement(WfsNs + "totalUpdated", updated.Count),
                    new XElement(WfsNs + "totalReplaced", 0),
                    new XElement(WfsNs + "totalDeleted", deleted)),
                inserted.Count == 0 ? null : new XElement(WfsNs + "InsertResults", inserted.Select(i => result(i.Key, i.Value))),
                updated.Count == 0 ? null : new XElement(WfsNs + "UpdateResults", updated.Select(rid => result(null, rid)))));
        }

        /// <summary>Sets one inclusion-area property from an element holding its value (or gml geometry); xsi:nil or no element clears it. Unknown names are ignored.</summary>
        static void SetProperty(Feature f, string name, XElement value)
        {
            bool nil = value == null || (bool?)value.Attribute(XsiNs + "nil") == true;
            if (name == "geometry")
            {
                var polygons = new List<List<double[]>>();
                if (!nil)
                    foreach (var polygon in value.Descendants(GmlNs + "Polygon"))
                    {
                        RequireWgs84(polygon.AncestorsAndSelf().Select(e => (string)e.Attribute("srsName")).FirstOrDefault(s => s != null), "srsName");
                        polygons.Add(polygon.Elements().Where(e => e.Name == GmlNs + "exterior" || e.Name == GmlNs + "interior")
                            .Select(r => ReadPosList(r.Descendants(GmlNs + "posList").Single())).ToList());
                    }
                f.Polygons = polygons;
            }
            else if (InclusionAreaSchema.Any(p => p[0] == name))
                f.Set(name, nil ? null : value.Value);
        }

        static double[] ReadPosList(XElement posList)
        {
            int dimension = posList.AncestorsAndSelf().Select(e => (int?)e.Attribute("srsDimension")).FirstOrDefault(d => d != null) ?? 2;
            var values = posList.Value.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                return ServiceData.ParsePosList(string.Join(" ", values.Where((v, i) => i % dimension < 2)));
            }
            catch (FormatException e)
            {
                throw new OgcException(400, "InvalidParameterValue", "posList", e.Message);
            }
        }
    }
}
