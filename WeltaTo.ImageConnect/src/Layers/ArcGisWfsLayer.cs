/*
 * Mirrors a WFS feature type in a local scratch file geodatabase feature class and turns local
 * edits back into WFS transaction elements. The constructor creates the feature class from the WFS
 * layer's field definitions, and RecreateLayer wraps it in a map layer that draws with a red
 * outline. MergeFeatures brings the class in line with a wfs:FeatureCollection, using the GmlId
 * field as the key that links a local row to a server feature. CreateWfsInsertFromFeature,
 * CreateWfsUpdateFromFeature and CreateWfsDeleteFromGmlId build wfs:Insert, wfs:Update and
 * wfs:Delete elements, with SetElementContent writing each attribute or geometry as XML.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Carto;
using WeltaTo.ArcGisUtility;
using System.Collections.Generic;
using WeltaTo.OGCUtility;
using WeltaTo.OGCUtility.OGC;
using OGC = WeltaTo.OGCUtility.OGC;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.esriSystem;


namespace WeltaTo.ImageConnect.Layers
{
    public class ArcGisWfsLayer
    {
        static readonly log4net.ILog logger = AddInLogging.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Supplies the field definitions, shape field name, feature type name, namespace and
        /// default CRS used by every other member.
        /// </summary>
        public WeltaTo.OGCUtility.WfsLayer OgcWfsLayer { get; private set; }

        public IFeatureWorkspace Workspace { get; private set; }
        public IFeatureClass FeatureClass { get; private set; }
        public IFeatureLayer Layer { get; private set; }
        public string LayerName { get; private set; }

        public ArcGisWfsLayer(WeltaTo.OGCUtility.WfsLayer wfsLayer, string layerName)
        {
            OgcWfsLayer = wfsLayer;
            LayerName = layerName;
            // Each instance creates a new scratch file geodatabase workspace to hold its own
            // feature class.
            Workspace = ArcGisUtility.Utility.CreateNewFileGdbScratchWorkspace() as IFeatureWorkspace;

            // Strip whitespace from feature class name (spaces not allowed)
            var featureClassName = Regex.Replace(layerName, @"\s", "");

            // The schema and shape field come straight from the WFS layer; a layer name such as
            // "Inclusion Area" yields the class name "InclusionArea".
            FeatureClass = Workspace.CreateFeatureClass(
                featureClassName,
                wfsLayer.Fields,
                null,
                null,
                esriFeatureType.esriFTSimple,
                wfsLayer.ShapeFieldName,
                null);
        }

        /// <summary>
        /// Each call builds a new FeatureLayer over the same feature class and replaces Layer, then
        /// registers this object as an extension of that layer.
        /// </summary>
        public void RecreateLayer()
        {
            Layer = new FeatureLayerClass();
            Layer.FeatureClass = FeatureClass;
            Layer.Name = LayerName;

            (Layer as ILayerExtensions).AddExtension(this);

            RgbColor outLine = new RgbColorClass();
            outLine.Red = 255;
            outLine.Green = 0;
            outLine.Blue = 0;

            RgbColor fill = new RgbColorClass();
            // A null fill colour makes polygon interiors transparent, so only the red outline of
            // width 2 is drawn.
            fill.NullColor = true;

            (Layer as IGeoFeatureLayer).Renderer =
                ArcGisUtility.Utility.CreateFillRenderer(fill, outLine, 2) as IFeatureRenderer;
        }

        /// <summary>
        /// Afterwards the feature class matches the collection: rows whose GmlId is in the
        /// collection are updated in place, every other row is deleted, and collection features
        /// with no matching row are inserted. For example, local rows A and B merged with a
        /// collection holding B and C delete A, update B and insert C.
        /// </summary>
        public void MergeFeatures(XElement wfsFeatureCollection)
        {
            logger.Info("MergeFeatures");
            // wfs:FeatureCollection/wfs:member
            var members = wfsFeatureCollection.Descendants(OGC.Namespaces.WfsNs + "member");

            var gmlIdindex = FeatureClass.Fields.FindField("GmlId");
            // GmlId is the only join key between local rows and WFS features, so the method throws
            // before any row is touched when the field is absent.
            if (gmlIdindex == -1)
            {
                throw new Exception("WFS layer has no primary key column GmlId");
            }

            // wfs:FeatureCollection/wfs:member/dg:{FeatureTypeName}[gml:id={WfsId}]
            XNamespace tns = OgcWfsLayer.FeatureTypeNamespace;
            var xmlname = tns + OgcWfsLayer.FeatureTypeName;

            // Make a list of what we are updating
            var changes = new Dictionary<string, XElement>();
            // Members with no element of the expected feature type, or with no gml:id, are
            // ignored; if two members share a gml:id, the later one wins because the indexer
            // overwrites.
            foreach (var m in members)
            {
                var el = m.Element(xmlname);
                if (el != null)
                {
                    var gmlid = el.Attribute(OGC.Namespaces.GmlNs + "id");
                    if (gmlid != null)
                        changes[gmlid.Value] = el;
                }
            }


            // Update
            var keeps = new HashSet<string>();
            IFeatureCursor cursor = null;
            try
            {
                IQueryFilter qf = new QueryFilterClass();

                // An empty query filter selects all rows, and the non-recycling update cursor lets
                // each row be stored or deleted as it is visited.
                cursor = FeatureClass.Update(qf, false);
                var feature = cursor.NextFeature();
                while (feature != null)
                {
                    // Delete feature?
                    var value = feature.get_Value(gmlIdindex);
                    var keep = false;
                    // A row whose GmlId is null or not a string can never match, so it falls
                    // through to deletion.
                    if (value is string)
                    {
                        var gmlId = (string)value;
                        XElement wfsfeature = null;
                        if (changes.TryGetValue(gmlId, out wfsfeature))
                        {
                            // Update feature in place.
                            keep = true;
                            WfsLayer.SetFeatureValues(feature, wfsfeature);
                            feature.Store();
                            // Recording the id here is what stops the insert pass below from
                            // creating a second copy of a feature that already exists.
                            keeps.Add(gmlId);
                        }
                    }
                    if (!keep)
                    {
                        feature.Delete();
                    }
                    feature = cursor.NextFeature();
                }
            }
            finally
            {
                if (cursor != null)
                {
                    // Released in the finally block so the COM cursor is freed even when storing
                    // or deleting a row throws.
                    if (System.Runtime.InteropServices.Marshal.IsComObject(cursor)) System.Runtime.InteropServices.Marshal.ReleaseComObject(cursor);
                }
            }

            // Add new features
            foreach (var kv in changes)
            {
                var gmlId = kv.Key;
                var wfsfeature = kv.Value;
                // Only ids never matched during the update pass reach this point, so each new
                // feature is created once.
                if (!keeps.Contains(gmlId))
                {
                    // We don't have this feature
                    var newFeature = FeatureClass.CreateFeature();
                    logger.Info("Created feature OID = " + newFeature.OID);

                    var subtypes = (IRowSubtypes)newFeature;
                    // Defaults are set first so fields the WFS element does not supply still get
                    // their default values before GmlId and the WFS values are written.
                    subtypes.InitDefaultValues();
                    newFeature.set_Value(gmlIdindex, gmlId);

                    WfsLayer.SetFeatureValues(newFeature, wfsfeature);

                    newFeature.Store();
                }
            }

            var fcManage = (IFeatureClassManage)FeatureClass;
            // The stored extent is recomputed because the deletions and inserts above can shrink
            // or grow it.
            fcManage.UpdateExtent();
        }

        /// <summary>
        /// The where clause "1 = 1" matches every row, so the feature class is emptied while its
        /// schema is kept.
        /// </summary>
        public void ClearFeatures()
        {
            var table = FeatureClass as ITable;
            var filter = new QueryFilterClass();
            filter.WhereClause = "1 = 1";
            table.DeleteSearchedRows(filter);
        }

        /// <summary>
        /// Builds a wfs:Update that targets one feature through a fes:ResourceId whose rid is the
        /// row's GmlId, with one wfs:Property per chosen field. A null fieldIndexes selects every
        /// field; otherwise only the listed indexes are written. Required non-geometry fields and
        /// GmlId are never written. A GmlId value that is not a string makes the cast below throw.
        /// </summary>
        public XElement CreateWfsUpdateFromFeature(
             IFeature feature,
             List<int> fieldIndexes)
        {
            var gmlIdindex = feature.Fields.FindField("GmlId");
            if (gmlIdindex == -1)
            {
                throw new Exception("WFS layer has no GML ID column \"GmlId\"");
            }

            var gmlId = (string)feature.get_Value(gmlIdindex);

            var transaction = new XElement(OGC.Namespaces.WfsNs + "Update",
                new XAttribute("typeName", "dg:" + OgcWfsLayer.FeatureTypeName)
            );
            transaction.Add(new XElement(OGC.Namespaces.FesNs + "Filter",
                new XElement(OGC.Namespaces.FesNs + "ResourceId",
                    new XAttribute("rid", gmlId))));

            for (int i = 0; i < feature.Fields.FieldCount; ++i)
            {
                if (fieldIndexes == null || fieldIndexes.Contains(i))
                {
                    var field = feature.Fields.get_Field(i);
                    // Geometry fields are written even when required; other required fields are
                    // skipped.
                    if (!field.Required || field.Type == esriFieldType.esriFieldTypeGeometry)
                    {
                        // This is an exact, case-sensitive name comparison.
                        if (field.Name != "GmlId")
                        {
                            var value = feature.get_Value(i);
                            var valueElement = new XElement(OGC.Namespaces.WfsNs + "Value");
                            SetElementContent(valueElement, value);
                            transaction.Add(new XElement(OGC.Namespaces.WfsNs + "Property",
                                new XElement(OGC.Namespaces.WfsNs + "ValueReference", "dg:" + field.Name),
                                valueElement));
                        }
                    }
                }
            }

            return transaction;
        }

        /// <summary>
        /// Writes every field except required non-geometry ones and GmlId, which is matched here
        /// without regard to case, as a child of a dg:{FeatureTypeName} element. The wrapping
        /// wfs:Insert carries the local OID as its handle attribute.
        /// </summary>
        public XElement CreateWfsInsertFromFeature(IFeature feature)
        {
            var feat = new XElement(OGC.Namespaces.DgNs + OgcWfsLayer.FeatureTypeName);

            for (int i = 0; i < feature.Fields.FieldCount; ++i)
            {
                var field = feature.Fields.get_Field(i);
                var value = feature.get_Value(i);

                if (field.Required && field.Type != esriFieldType.esriFieldTypeGeometry)
                {
                    continue;
                }
                if (String.Compare(field.Name, "GmlId", true) != 0)
                {
                    var el = new XElement(OGC.Namespaces.DgNs + field.Name);
                    SetElementContent(el, value);
                    feat.Add(el);
                }
            }

            var transaction = new XElement(OGC.Namespaces.WfsNs + "Insert",
                new XAttribute("handle", feature.OID),
                feat);

            return transaction;
        }
        /// <summary>
        /// Builds a wfs:Delete that selects exactly one feature of this type through a
        /// fes:ResourceId filter on the given GmlId.
        /// </summary>
        public XElement CreateWfsDeleteFromGmlId(string gmlId)
        {
            var transaction = new XElement(OGC.Namespaces.WfsNs + "Delete",
                new XAttribute("typeName", "dg:" + OgcWfsLayer.FeatureTypeName),
                    new XElement(OGC.Namespaces.FesNs + "Filter",
                        new XElement(OGC.Namespaces.FesNs + "ResourceId",
                            new XAttribute("rid", gmlId)
                       )
                    )
              );
            return transaction;
        }

        /// <summary>
        /// Chooses the XML form from the runtime type of the value. A geometry is written only when
        /// the feature type's DefaultCRS yields an EPSG code; it is then projected to that system
        /// when a spatial reference can be created, converted to GML with polygons turned into
        /// multi-surfaces, and tagged with srsName. Without an EPSG code the element is left empty.
        /// </summary>
        void SetElementContent(XElement element, object value)
        {
            if (value is IGeometry)
            {
                var geom = (IGeometry)value;
                // ExtractEpsg fills this through the ref parameter when the CRS string holds an
                // EPSG code.
                int srid = 0;
                if (WeltaTo.OGCUtility.OGC.URN.ExtractEpsg(OgcWfsLayer.FeatureType.DefaultCRS, ref srid))
                {
                    // Convert geometry to same SRS as the layer
                    var sr = ArcGisUtility.Utility.CreateSpatialReferenceBySRID(srid);
                    if (sr != null)
                    {
                        // need to clone the geometry. Otherwise, Project() blows up
                        geom = ((IClone)geom).Clone() as IGeometry;
                        geom.Project(sr);
                    }
                    var gml = GeometryToGml.Convert(geom);
                    gml = GML.ConvertPolygonToMultiSurface(gml);
                    gml.Add(new XAttribute("srsName", OgcWfsLayer.FeatureType.DefaultCRS));
                    element.Add(gml);
                    return;
                }

                // For now, just skip writing the geometry
            }
            else if (value == null || value == System.DBNull.Value)
            {
                // xsi:nil="true" marks the element as having no value, in place of writing empty
                // text.
                element.Add(new XAttribute(OGC.Namespaces.XsiNs + "nil", "true"));
                return;
            }
            else if (value is DateTime)
            {
                // The "s" format gives yyyy-MM-ddTHH:mm:ss with no time-zone part.
                element.Add(((DateTime)value).ToString("s"));
                return;
            }
            else if (value is Double)
            {
                // "R" with the invariant culture gives text that parses back to the same double
                // and always uses '.' as the decimal separator, so 0.1 is written as "0.1" on
                // every machine.
                element.Add(((Double)value).ToString("R", CultureInfo.InvariantCulture));
                return;
            }
            else if (value is float)
            {
                element.Add(((float)value).ToString("R", CultureInfo.InvariantCulture));
                return;
            }
            else if (value is Guid)
            {
                // "D" gives 32 hex digits grouped by hyphens, without braces.
                element.Add(((Guid)value).ToString("D"));
                return;
            }
            else
            {
                element.Add(value.ToString());
            }
        }
    }
}
