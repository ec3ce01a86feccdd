/*
 * Keeps RPM change polygons in an in-memory feature class, shows them through a feature layer, and
 * exports them to another workspace. The constructor must set the coordinate system code before it
 * builds the feature class, because the shape field reads that code. Building the fields also
 * fills the name-to-type dictionary that AddItems later uses to copy RPMFeature properties into
 * the feature buffer. ClearItems empties the class. ExportFeatureClass reads every row back into
 * RPMFeature objects and saves them with a WGS84 spatial reference; for shapefile targets it also
 * writes a .lyr file using the year-based renderer from CreateRpmPolygonRenderer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.esriSystem;
using WeltaTo.ArcGisUtility;
using WeltaTo.ImageConnect.Models;
using System.IO;
using System.Reflection;
using log4net;

namespace WeltaTo.ImageConnect.Layers
{
    public class RPMPolygonLayer
    {
        /// <summary>
        /// In-memory feature class behind the layer: AddItems writes to it, ClearItems empties it
        /// and ExportFeatureClass reads it.
        /// </summary>
        private readonly IFeatureClass fc;
        private readonly IFeatureRenderer selectionRenderer;
        /// <summary>
        /// Coordinate system code that CreateShapeField turns into a geographic coordinate system
        /// for the shape field.
        /// </summary>
        private readonly int SREF;
        private readonly IFeatureLayer layer;

        //create a dictionary to link field names with the data type of the respective fields
        private Dictionary<string, Type> fieldDictionary = new Dictionary<string, Type>();

        private static readonly ILog logger = AddInLogging.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public RPMPolygonLayer(IFeatureWorkspace inMemoryWorkspace, string layerName, int sref,
            IFeatureRenderer renderer, IFeatureRenderer selectionRenderer)
        {
            // Assigned first because CreateInMemoryFeatureClass reaches CreateShapeField, which
            // reads SREF.
            this.SREF = sref;

            this.fc = CreateInMemoryFeatureClass(inMemoryWorkspace, layerName);
            // Must run after fc is set, because CreateFeatureLayer binds the new layer to fc.
            this.layer = CreateFeatureLayer(layerName, renderer);
            this.selectionRenderer = selectionRenderer;
        }

        public IFeatureLayer Layer
        {
            get { return layer; }
        }

        /// <summary>
        /// Inserts the items in ascending Year order through one buffered insert cursor and one
        /// reused feature buffer; an empty sequence creates neither. Any failure is logged and
        /// rethrown, and the cursor is released in every case.
        /// </summary>
        public void AddItems(IEnumerable<RPMFeature> polygonItems)
        {
            IFeatureCursor insertCursor = null;
            try
            {
                var orderedFeatures = polygonItems.OrderBy(x => x.Year).ToList();
                if (orderedFeatures.Count() > 0)
                {
                    IFeatureBuffer buffer = fc.CreateFeatureBuffer();

                    // Passing true asks for a buffered cursor, so rows may be held back until
                    // Flush below.
                    insertCursor = fc.Insert(true);

                    foreach (var item in orderedFeatures)
                    {
                        MapItemToGDB(item, buffer);
                        insertCursor.InsertFeature(buffer);

                        //set all nullable fields to null to avoid errors when inserting
                        var fields = buffer.Fields;
                        IField field = null;
                        // The same buffer is reused for the next item, and MapItemToGDB writes
                        // only the fields it finds in fieldDictionary, so clearing the nullable
                        // fields here stops one item's values from carrying into the next row.
                        for (int i = 0; i < fields.FieldCount; i++)
                        {
                            field = fields.get_Field(i);
                            var fieldIndex = fields.FindField(field.Name);
                            if (field.IsNullable)
                                buffer.set_Value(fieldIndex, DBNull.Value);
                        }
                    }

                    // Pushes rows still held in the cursor's buffer into the feature class before
                    // the cursor is released.
                    insertCursor.Flush();
                }
            }
            catch (Exception e)
            {
                logger.Error(e);
                throw;
            }
            finally
            {
                // Releases the COM cursor at once instead of waiting for garbage collection; it is
                // still null when the list was empty or the failure came before Insert.
                if (insertCursor != null)
                    if (Marshal.IsComObject(insertCursor)) Marshal.ReleaseComObject(insertCursor);
            }
        }

        /// <summary>
        /// Deletes every row whose object id is zero or more, which empties the in-memory class;
        /// the class, its fields and the layer remain.
        /// </summary>
        public void ClearItems()
        {
            var table = fc as ITable;
            var filter = new QueryFilterClass();
            filter.WhereClause = "ObjectId >= 0";
            table.DeleteSearchedRows(filter);
        }

        /// <summary>
        /// Copies every feature into RPMFeature objects and saves them as a new feature class in
        /// targetWorkspace, optionally inside targetFeatureDataset. Returns false when the save
        /// yields no class and true otherwise; read and save errors are rethrown wrapped in a new
        /// Exception. For a shapefile workspace it also writes a .lyr file next to the output.
        /// </summary>
        public bool ExportFeatureClass(IWorkspace targetWorkspace, IFeatureDataset targetFeatureDataset,
            string targetFeatureClassName, ITrackCancel canceller)
        {
            if (null == targetWorkspace)
            {
                throw new ArgumentNullException("targetWorkspace");
            }

            if (null == targetFeatureClassName)
            {
                throw new ArgumentNullException("targetFeatureClassName");
            }

            IFeatureCursor cursor = null;
            IFeatureClass outFeatures;
            List<RPMFeature> featureList = new List<RPMFeature>();

            try
            {
                // Indexes are looked up by name once, before the loop. The casts below expect the
                // string and int values that AddItems stored, so a null in any of these fields
                // makes the read throw.
                int IDX_ID = fc.FindField("id");
                int IDX_CHANGEDATE = fc.FindField("ChangeDate");
                int IDX_TYPE = fc.FindField("Type");
                int IDX_YM = fc.FindField("Year_Month");
                int IDX_YR = fc.FindField("Year");
                int IDX_VC = fc.FindField("VegChange");
                int IDX_SHAPE = fc.FindField("Shape");

                // The output is given a WGS84 spatial reference, independent of SREF.
                ISpatialReference sr = ArcGisUtility.Utility.CreateSpatialReferenceBySRID(WGS84Constants.WKID);
                // A non-recycling cursor (false) returns a separate feature object for each row,
                // so each Shape can be kept in its RPMFeature after the cursor moves on.
                cursor = fc.Search(null, false);
                IFeature feature;

                while ((feature = cursor.NextFeature()) != null)
                {
                    RPMFeature item = new RPMFeature()
                    {
                        id = (string)feature.get_Value(IDX_ID),
                        ChangeDate = (int)feature.get_Value(IDX_CHANGEDATE),
                        Shape = (IPolygon)feature.Shape,
                        Type = (string)feature.get_Value(IDX_TYPE),
                        Year_Month = (int)feature.get_Value(IDX_YM),
                        Year = (int)feature.get_Value(IDX_YR),
                        VegChange = (int)feature.get_Value(IDX_VC)

                    };

                    featureList.Add(item);
                }

                outFeatures = ArcGisUtility.Utility.SaveObjectsToFeatureClass(
                    targetWorkspace,
                    targetFeatureDataset,
                    targetFeatureClassName,
                    sr,
                    null,
                    null,
                    featureList,
                    canceller);

                if (null == outFeatures)
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                throw new Exception("Could not export RPM polygons to feature class.", e);
            }
            finally
            {
                if (null != cursor)
                {
                    if (Marshal.IsComObject(cursor)) Marshal.ReleaseComObject(cursor);
                }
            }

            // Non-shapefile targets end here; only shapefiles get the companion .lyr file.
            if (!targetWorkspace.WorkspaceIsShapefileWorkspace())
            {
                return true;
            }

            //output is a shapefile, so write a lyr file with the RPM renderer beside it

            var layerName = Path.GetFileNameWithoutExtension(targetFeatureClassName);

            logger.Info("Writing lyr file for exported RPM shapefile:  " + layerName);

            IFeatureWorkspace workspace = targetWorkspace as IFeatureWorkspace;
            // The class is reopened by its name without the extension. For example, a target name
            // of "rpm_change.shp" opens "rpm_change" and later writes "rpm_change.lyr" in the
            // workspace folder.
            IFeatureClass featureClass = workspace.OpenFeatureClass(layerName);

            IFeatureLayer layer = new FeatureLayerClass();
            layer.Name = layerName;
            layer.FeatureClass = featureClass;

            IGeoFeatureLayer geoFeatureLayer = layer as IGeoFeatureLayer;
            // The exported layer uses the year-based renderer, not the renderer passed to the
            // constructor.
            geoFeatureLayer.Renderer = (IFeatureRenderer)CreateRpmPolygonRenderer();

            var workspaceDirectory = targetWorkspace.PathName;
            var lyrFile = Path.Combine(workspaceDirectory, layerName) + ".lyr";

            // An existing .lyr file of the same name is deleted first; if that fails, the export
            // throws with the file path and no new layer file is written.
            if (File.Exists(lyrFile))
            {
                try
                {
                    File.Delete(lyrFile);
                }
                catch (Exception)
                {
                    throw new Exception("Could not overwrite existing layer file:  " + lyrFile);
                }
            }

            // The layer file is created, filled with the layer and its renderer, saved and closed
            // in that order.
            var layerFile = new LayerFileClass();
            layerFile.New(lyrFile);
            layerFile.ReplaceContents(layer);
            layerFile.Save();
            layerFile.Close();
            return true;
        }

        /// <summary>
        /// Builds a renderer that draws hollow polygons by their Year value. The current calendar
        /// year and the nine years before it each get their own outline colour, from red for the
        /// newest to blue for the oldest; any other Year falls back to a white outline. The years
        /// come from the clock, so a feature's colour shifts with each new calendar year.
        /// </summary>
        public static IUniqueValueRenderer CreateRpmPolygonRenderer()
        {
            string[] years = new string[10];

            var startYear = DateTime.Now.Year;

            for (int i = 0; i < 10; i++)
            {
                // With current year Y, years[0] is "Y" and years[9] is "Y-9"; they are strings
                // because they become the renderer's value keys.
                years[i] = (startYear - i).ToString();
            }

            // One row per entry in years, so the table must keep ten rows; row i colours years[i].
            int[,] RGB = new int[,] {
                { 240, 0, 0}, {240, 130, 0}, {240, 200, 0}, {240, 240, 0}, {150, 240, 0}, //red - yellow-green
                {0, 180, 0}, {0, 180, 180}, {0, 240, 240}, {60, 160, 240}, {0, 0, 240} //green - blue
            };

            IUniqueValueRenderer uniqueRenderer = new UniqueValueRendererClass();
            uniqueRenderer.FieldCount = 1;
            uniqueRenderer.set_Field(0, "Year"); 

            var index = 0;
            foreach (var year in years)
            {
                ISimpleFillSymbol symbol = new SimpleFillSymbolClass();
                // A hollow fill leaves the interior undrawn, so only the coloured outline shows.
                symbol.Style = esriSimpleFillStyle.esriSFSHollow;
                IRgbColor colour = new RgbColorClass();
                colour.Red = RGB[index, 0];
                colour.Green = RGB[index, 1];
                colour.Blue = RGB[index, 2];
                ISimpleLineSymbol outlineSymbol = new SimpleLineSymbolClass();
                outlineSymbol.Width = 1.5;
                outlineSymbol.Color = colour;
                symbol.Outline = outlineSymbol;
                uniqueRenderer.AddValue(year, "Year", symbol as ISymbol);
                // Each year gets a legend label such as "change detected Y".
                uniqueRenderer.set_Label(year, "change detected " + year);
                uniqueRenderer.set_Symbol(year, symbol as ISymbol);
                index++;
            }

            ISimpleFillSymbol symbol2 = new SimpleFillSymbolClass();
            symbol2.Style = esriSimpleFillStyle.esriSFSHollow;
            IRgbColor color2 = new RgbColorClass();
            color2.Red = 255;
            color2.Green = 255;
            color2.Blue = 255;
            ISimpleLineSymbol outlineSymbol2 = new SimpleLineSymbolClass();
            outlineSymbol2.Width = 1.5;
            outlineSymbol2.Color = color2;
            symbol2.Outline = outlineSymbol2;
            // The white default symbol covers every Year outside the ten listed, and
            // UseDefaultSymbol must be true for it to be drawn.
            uniqueRenderer.DefaultSymbol = (ISymbol)symbol2;
            uniqueRenderer.DefaultLabel = "older change detected";
            uniqueRenderer.UseDefaultSymbol = true;

            return uniqueRenderer;
        }


        /// <summary>
        /// Maps an RPM feature and its associated properties to a GDB feature class.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="inMemFeatureBuffer"></param>
        private void MapItemToGDB(RPMFeature item, IFeatureBuffer inMemFeatureBuffer)
        {
            // Walks every property-derived entry in fieldDictionary and copies the matching
            // RPMFeature property value into the buffer; entries whose field is absent from the
            // buffer are skipped.
            foreach (var fieldDef in fieldDictionary)
            {
                var fieldName = fieldDef.Key;
                Type fieldType = fieldDef.Value;

                var fieldIdx = inMemFeatureBuffer.Fields.FindField(fieldName);

                //make sure the geodatabase contains one of our standard fields.  otherwise ignore.
                if (fieldIdx != -1)
                {
                    //make sure the object contains the standard field before trying to output it.
                    var propArray = typeof(RPMFeature).GetProperties();
                    bool found = propArray.Any(p => p.Name == fieldName);
                    if (found)
                    {
                        var propInfo = typeof(RPMFeature).GetProperty(fieldName);

                        //catch screwy fields that typecasting cannot handle.
                        if (fieldType == typeof(bool))
                        {
                            // Bool properties are stored in string fields (see
                            // CreateStandardWFSFields), so the value is written as "True" or
                            // "False", or as DBNull when its text does not parse.
                            bool intermediate;
                            var success = bool.TryParse(propInfo.GetValue(item, null).ToString(), out intermediate);
                            if (success)
                            {
                                inMemFeatureBuffer.set_Value(fieldIdx, intermediate ? "True" : "False");
                            }
                            else
                            {
                                inMemFeatureBuffer.set_Value(fieldIdx, DBNull.Value);
                            }
                        }
                        else
                        {
                            // Every other value, including the polygon for the geometry field, is
                            // written as the property returns it.
                            inMemFeatureBuffer.set_Value(fieldIdx, propInfo.GetValue(item, null));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Wraps fc in a feature layer named layerName, draws it with the given renderer and sets
        /// its layer weight from LayerWeights.Rpm.
        /// </summary>
        private IFeatureLayer CreateFeatureLayer(string layerName, IFeatureRenderer renderer)
        {
            IFeatureLayer inMemoryLyr = new FeatureLayerClass();
            inMemoryLyr.Name = layerName;
            inMemoryLyr.FeatureClass = fc;
            IGeoFeatureLayer geoFeatureLayer = inMemoryLyr as IGeoFeatureLayer;
            geoFeatureLayer.Renderer = renderer;

            //raise the layer weight to 200 so zoom to works nicely on the layer
            ILayerPosition layerPosition = inMemoryLyr as ILayerPosition;
            layerPosition.LayerWeight = (double)Services.LayerApplicationService.LayerWeights.Rpm;

            return inMemoryLyr;
        }

        /// <summary>
        /// Passes "SHAPE" as the shape field name, which matches the name CreateShapeField gives
        /// the geometry field.
        /// </summary>
        private IFeatureClass CreateInMemoryFeatureClass(IFeatureWorkspace workspace, string name)
        {
            IFields standardFields = CreateStandardWFSFields();
            IFeatureClass featureClass = workspace.CreateFeatureClass(name, standardFields, null, null,
                esriFeatureType.esriFTSimple, "SHAPE", null);

            return featureClass;
        }

        /// <summary>
        /// Builds one field per public RPMFeature property, in reflection order. It also replaces
        /// fieldDictionary with the same name-to-type map, so MapItemToGDB later writes the same
        /// set. string and bool properties become string fields, double and int properties become
        /// double and integer fields, and an IPolygon property is replaced by the geometry field.
        /// </summary>
        private IFields CreateStandardWFSFields()
        {
            PropertyInfo[] propertyInfos = typeof(RPMFeature).GetProperties();

            fieldDictionary = propertyInfos.ToDictionary(p => p.Name, p => p.PropertyType);

            IFields fields = new FieldsClass();
            IFieldsEdit fieldsEdit = fields as IFieldsEdit;
            // The field count is fixed before filling, so each dictionary entry gets exactly one
            // set_Field call at its own index.
            fieldsEdit.FieldCount_2 = fieldDictionary.Count();

            int fieldIdx = 0;
            foreach (var fieldDef in fieldDictionary)
            {
                var field = new FieldClass();
                IFieldEdit fieldEdit = field as IFieldEdit;
                fieldEdit.Name_2 = fieldDef.Key;

                if (fieldDef.Value == typeof(string) || fieldDef.Value == typeof(bool))
                {
                    fieldEdit.Type_2 = esriFieldType.esriFieldTypeString;
                }
                else if (fieldDef.Value == typeof(double))
                {
                    fieldEdit.Type_2 = esriFieldType.esriFieldTypeDouble;
                }
                else if (fieldDef.Value == typeof(int))
                {
                    fieldEdit.Type_2 = esriFieldType.esriFieldTypeInteger;
                }
                else if (fieldDef.Value == typeof(IPolygon))
                {
                    field = CreateShapeField() as FieldClass;
                }
                fieldsEdit.set_Field(fieldIdx, field);
                fieldIdx++;
            }

            return fields;
        }

        /// <summary>
        /// Builds the polygon geometry field named SHAPE, whose spatial reference is the geographic
        /// coordinate system created from SREF.
        /// </summary>
        private IField CreateShapeField()
        {
            // create a new spatial reference
            Type t = typeof(SpatialReferenceEnvironmentClass);
            ISpatialReferenceFactory2 factory2 = System.Activator.CreateInstance(t) as ISpatialReferenceFactory2;

            // create the shape field with the geometry type and the new spatial reference
            IGeometryDef geometryDef = new GeometryDefClass();
            IGeometryDefEdit geometryDefEdit = geometryDef as IGeometryDefEdit;
            geometryDefEdit.GeometryType_2 = esriGeometryType.esriGeometryPolygon;
            IGeographicCoordinateSystem sr = factory2.CreateGeographicCoordinateSystem(SREF);
            geometryDefEdit.SpatialReference_2 = sr; //set the custom sr on the shape field
            IField field = new FieldClass()
            {
                Name_2 = "SHAPE",
                Type_2 = esriFieldType.esriFieldTypeGeometry,
                GeometryDef_2 = geometryDef
            };

            return field;
        }

    }
}
