using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.esriSystem;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace WeltaTo.ArcGisUtility
{
    /// <summary>
    /// Global utility functions useful when dealing with ArcGIS data.
    /// </summary>
    public static class Utility
    {
        public const string ObjectIdFieldName = "ObjectId";
        public const string ShapeFieldName = "Shape";

        /**********************************************************************/
        /* Public functions.                                                  */
        /**********************************************************************/

        /// <summary>
        /// Get a spatial reference object by SRID.
        /// </summary>
        public static ISpatialReference CreateSpatialReferenceBySRID(int epsgCode)
        {
            Type type = typeof(SpatialReferenceEnvironmentClass);
            ISpatialReferenceFactory2 factory = Activator.CreateInstance(type)
                as ISpatialReferenceFactory2;
            return factory.CreateSpatialReference(epsgCode);
        }

        /// <summary>
        /// Creates a new shapefile with a single feature added using the given geometry.
        /// </summary>
        public static void WriteShapeToShapefile(string shapefile, IGeometry geometry)
        {
            List<IGeometry> geometryList = new List<IGeometry> { geometry };
            WriteShapesToShapefile(shapefile, geometryList);
        }

        /// <summary>
        /// Creates a new shapefile with one feature added for each geometry in the argument.
        /// </summary>
        public static void WriteShapesToShapefile(string shapefile, IEnumerable<IGeometry> geometries)
        {
            string directory = Path.GetDirectoryName(shapefile);
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            IWorkspace workspace = OpenShapefileWorkspace(directory);
            string name = Path.GetFileName(shapefile);
            IFeatureWorkspace featureWorkspace = workspace as IFeatureWorkspace;

            bool firstShape = true;
            IFeatureClass featureClass = null;

            foreach (IGeometry geometry in geometries)
            {
                if (firstShape)
                {
                    IFieldsEdit fields = new FieldsClass();
                    fields.FieldCount_2 = 2;

                    //  Create the ObjectId field
                    IFieldEdit objectId = new FieldClass();
                    objectId.Name_2 = ObjectIdFieldName;
                    objectId.Type_2 = esriFieldType.esriFieldTypeOID;
                    fields.set_Field(0, objectId);

                    //  Create the Shape field
                    IFieldEdit shapeField = new FieldClass();
                    shapeField.Name_2 = ShapeFieldName;
                    shapeField.Type_2 = esriFieldType.esriFieldTypeGeometry;
                    IGeometryDefEdit geometryDef = new GeometryDefClass();
                    geometryDef.GeometryType_2 = geometry.GeometryType;
                    geometryDef.SpatialReference_2 = geometry.SpatialReference;
                    shapeField.GeometryDef_2 = geometryDef;
                    fields.set_Field(1, shapeField);

                    //  Create a shapefile feature class to hold the features
                    featureClass = featureWorkspace.CreateFeatureClass(
                        name,
                        fields,
                        null,
                        null,
                        esriFeatureType.esriFTSimple,
                        ShapeFieldName,
                        null);

                    firstShape = false;
                }

                //  Add the feature to the feature class.
                IFeature newFeature = featureClass.CreateFeature();
                newFeature.Shape = geometry;
                newFeature.Store();
            }
        }

        /// <summary>
        /// Open the workspace represented by the given directory.  The directory must
        /// exist and contain at least one shapefile.
        /// </summary>
        public static IWorkspace OpenShapefileWorkspace(string directory)
        {
            if(!Directory.Exists(directory))
            {
                throw new Exception("Cannot open shapefile workspace because directory does not exist:  " + directory);
            }

            //  Get the class type and instantiate it as a IWorkspaceFactory object.
            Type factoryType = typeof(ESRI.ArcGIS.DataSourcesFile.ShapefileWorkspaceFactoryClass);
            IWorkspaceFactory workspaceFactory = (IWorkspaceFactory)Activator.CreateInstance(factoryType);

            return workspaceFactory.OpenFromFile(directory, 0);
        }

        public static IFeatureWorkspace CreateInMemoryWorkspace(string name)
        {
            Type factoryType = typeof(ESRI.ArcGIS.DataSourcesGDB.InMemoryWorkspaceFactoryClass);
            IWorkspaceFactory2 workspaceFactory = Activator.CreateInstance(factoryType) as IWorkspaceFactory2;
            IWorkspaceName workspaceName = workspaceFactory.Create(null, name, null, 0);
            IName name2 = (IName)workspaceName;
            IFeatureWorkspace workspace = name2.Open() as IFeatureWorkspace;
            return workspace;
        }

        public static IWorkspace CreateFileGdbScratchWorkspace()
        {
            Type factoryType = typeof(
                ESRI.ArcGIS.DataSourcesGDB.FileGDBScratchWorkspaceFactoryClass);
            IScratchWorkspaceFactory workspaceFactory = (IScratchWorkspaceFactory)Activator.CreateInstance(factoryType);
            IWorkspace workspace = workspaceFactory.DefaultScratchWorkspace;
            return workspace;
        }

        public static IWorkspace CreateNewFileGdbScratchWorkspace()
        {
            Type factoryType = typeof(
                ESRI.ArcGIS.DataSourcesGDB.FileGDBScratchWorkspaceFactoryClass);
            IScratchWorkspaceFactory2 workspaceFactory = (IScratchWorkspaceFactory2)Activator.CreateInstance(factoryType);
            IWorkspace workspace = workspaceFactory.CreateNewScratchWorkspace();
            return workspace;
        }

        public static IWorkspace CreateFileGdbWorkspace(string folder, string workspaceName)
        {
            Type type = typeof(ESRI.ArcGIS.DataSourcesGDB.FileGDBWorkspaceFactoryClass);
            IWorkspaceFactory workspaceFactory = (IWorkspaceFactory)Activator.CreateInstance(type);
            IWorkspaceName gdbWorkspaceName = workspaceFactory.Create(folder, workspaceName, null, 0);
            IName name = (IName)gdbWorkspaceName;
            return (IWorkspace)name.Open();
        }

        public static bool WorkspaceIsShapefileWorkspace(this IWorkspace workspace)
        {
            if (workspace == null)
            {
                throw new ArgumentNullException("workspace");
            }
            string classId = ((IUID)workspace.WorkspaceFactory.GetClassID()).Value as string;
            return classId == "{A06ADB96-D95C-11D1-AA81-00C04FA33A15}";
        }

        public static IField ShapeFieldFromFields(IFields fields)
        {
            for (int fieldIndex = 0; fieldIndex < fields.FieldCount; ++fieldIndex)
            {
                IField field = fields.get_Field(fieldIndex);
                if (field.Type == esriFieldType.esriFieldTypeGeometry)
                {
                    return field;
                }
            }
            return null;
        }

        /// <summary>
        /// Map the given type to the ESRI field type that best corresponds with it and return the value through
        /// the provided ref parameter.  Return true on success or false if the type cannot be mapped.
        /// </summary>
        public static bool EsriFieldTypeForDotNetType(Type type, ref esriFieldType esriType)
        {
            if (type == typeof(string))
            {
                esriType = esriFieldType.esriFieldTypeString;
            }
            else if (type == typeof(int) || type == typeof(long))
            {
                esriType = esriFieldType.esriFieldTypeInteger;
            }
            else if (type == typeof(short) || type == typeof(bool))
            {
                esriType = esriFieldType.esriFieldTypeSmallInteger;
            }
            else if (type == typeof(Guid))
            {
                esriType = esriFieldType.esriFieldTypeGUID;
            }
            else if (type == typeof(float))
            {
                esriType = esriFieldType.esriFieldTypeSingle;
            }
            else if (type == typeof(double))
            {
                esriType = esriFieldType.esriFieldTypeDouble;
            }
            else if (type == typeof(DateTime))
            {
                esriType = esriFieldType.esriFieldTypeDate;
            }
            else
            {
                return false;
            }
            return true;
        }

        public static IFieldsEdit CreateFeatureClassFields(
            List<FeatureClassField> fields,
            esriGeometryType geometryType,
            ISpatialReference spatialReference)
        {
            IFieldsEdit featureClassFields = new FieldsClass();
            featureClassFields.FieldCount_2 = fields.Count + 2;

            IFieldEdit2 objectIdField = new FieldClass();
            objectIdField.Name_2 = Utility.ObjectIdFieldName;
            objectIdField.Type_2 = esriFieldType.esriFieldTypeOID;
            featureClassFields.set_Field(0, objectIdField);

            IFieldEdit2 shapeField = new FieldClass();
            shapeField.Name_2 = Utility.ShapeFieldName;
            shapeField.Type_2 = esriFieldType.esriFieldTypeGeometry;
            IGeometryDefEdit geometryDef = new GeometryDefClass();
            geometryDef.GeometryType_2 = geometryType;
            geometryDef.SpatialReference_2 = spatialReference;
            shapeField.GeometryDef_2 = geometryDef;
            featureClassFields.set_Field(1, shapeField);

            for (int fieldIndex = 0; fieldIndex < fields.Count; ++fieldIndex)
            {
                FeatureClassField srcField = fields[fieldIndex];
                IFieldEdit2 dstField = new FieldClass();
                dstField.Name_2 = srcField.Name;
                dstField.Type_2 = srcField.FieldType;
                dstField.IsNullable_2 = srcField.IsNullable;
                if (srcField.DefaultValue != null)
                {
                    dstField.DefaultValue_2 = srcField.DefaultValue;
                }
                if (srcField.FieldType == esriFieldType.esriFieldTypeString)
                {
                    dstField.Length_2 = srcField.Length;
                }
                featureClassFields.set_Field(fieldIndex + 2, dstField);
            }

            return featureClassFields;
        }

        /// <summary>
        /// Create a set of fields to use for creating a feature class based on the given type.  The type must
        /// be a class and must contain exactly one spatial property, whose type can be IPoint, IPolyline, or
        /// IPolygon.  All other public properties of the given type must be mapped to value ESRI field types
        /// as defined by an invokation of EsriFieldTypeForDotNetType.
        /// 
        /// The type is required to have public setters and getters for all properties.
        /// 
        /// ignoreFieldNames is a set of field names (a instance of the same type as the argument type) that should not
        /// be converted to fields.
        /// 
        /// fieldNameMapping maps the name of the instance type's property to they dataset's field name.  There must
        /// not be any duplication in the mapping's value.
        /// </summary>
        public static IFieldsEdit CreateFeatureClassFieldsFromType(
            Type type,
            ISpatialReference spatialReference,
            IEnumerable<string> ignoreFieldNames,
            IDictionary<string, string> fieldNameMapping)
        {
            if (ignoreFieldNames == null)
            {
                ignoreFieldNames = new List<string>();
            }

            if(fieldNameMapping == null)
            {
                fieldNameMapping = new Dictionary<string, string>();
            }

            // Check for duplicates in the field names.

            var duplicates = fieldNameMapping.Values
                .GroupBy(value => value, StringComparer.InvariantCultureIgnoreCase)
                .Where(group => group.Count() > 1);
            if (duplicates.Count() > 0)
            {
                throw new Exception("Some field name mappings have the same target field name:  " +
                    string.Join(" ", from d in duplicates select d.Key));
            }
            HashSet<string> ignoredFieldNamesSet = new HashSet<string>(ignoreFieldNames, StringComparer.OrdinalIgnoreCase);

            //  Get the spatial property from the given type and confirm there's a single one.
            List<PropertyInfo> propertyInfos = (from prop in type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                                                where !ignoredFieldNamesSet.Contains(prop.Name)
                                                select prop).ToList();

            esriGeometryType shapeType = esriGeometryType.esriGeometryNull;
            PropertyInfo shapeProperty = null;
            foreach (PropertyInfo pi in propertyInfos)
            {
                esriGeometryType thisType = esriGeometryType.esriGeometryNull;
                if (pi.PropertyType == typeof(IPoint))
                {
                    thisType = esriGeometryType.esriGeometryPoint;
                }
                else if (pi.PropertyType == typeof(IPolyline))
                {
                    thisType = esriGeometryType.esriGeometryPolyline;
                }
                else if (pi.PropertyType == typeof(IPolygon))
                {
                    thisType = esriGeometryType.esriGeometryPolygon;
                }

                if (thisType != esriGeometryType.esriGeometryNull)
                {
                    if (shapeType != esriGeometryType.esriGeometryNull)
                    {
                        throw new Exception("Type " + type.Name + " has more than one spatial property");
                    }
                    shapeType = thisType;
                    shapeProperty = pi;
                }
            }

            if (shapeType == esriGeometryType.esriGeometryNull)
            {
                throw new Exception("Type " + type.Name + " has no spatial property");
            }

            HashSet<string> names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (PropertyInfo pi in propertyInfos)
            {
                if (!names.Add(pi.Name))
                {
                    throw new Exception("Multiple properties in type " + type.Name +
                        " have the same name (e.g. " + pi.Name + ")");
                }
            }
            IFields newFields = new FieldsClass();

            //  Add the OBJECTID field
            IFieldEdit2 objectIdField = new FieldClass();
            objectIdField.Name_2 = ObjectIdFieldName;
            objectIdField.Type_2 = esriFieldType.esriFieldTypeOID;
            ((IFieldsEdit)newFields).AddField(objectIdField);

            //  Add the shape field
            IFieldEdit2 shapeField = new FieldClass();
            shapeField.Name_2 = Utility.ShapeFieldName;
            shapeField.Type_2 = esriFieldType.esriFieldTypeGeometry;
            IGeometryDefEdit geometryDef = new GeometryDefClass();
            geometryDef.GeometryType_2 = shapeType;
            geometryDef.SpatialReference_2 = spatialReference;
            shapeField.GeometryDef_2 = geometryDef;
            ((IFieldsEdit)newFields).AddField(shapeField);

            // Add fields for all other properties
            foreach (PropertyInfo pi in propertyInfos)
            {
                if (string.Compare(pi.Name, ObjectIdFieldName, true) != 0 &&
                    string.Compare(pi.Name, Utility.ShapeFieldName, true) != 0 &&
                    pi != shapeProperty)
                {
                    string fieldName = null;
                    if (!fieldNameMapping.TryGetValue(pi.Name, out fieldName))
                    {
                        fieldName = pi.Name;
                    }
                    IFieldEdit2 newField = new FieldClass();
                    newField.Name_2 = fieldName;
                    esriFieldType fieldType = esriFieldType.esriFieldTypeString;
                    if (EsriFieldTypeForDotNetType(pi.PropertyType, ref fieldType))
                    {
                        newField.Type_2 = fieldType;

                        //  Some fields have to have a length.  Just pick a big number if the field is a string.
                        if (fieldType == esriFieldType.esriFieldTypeString)
                        {
                            newField.Length_2 = 50;
                        }

                        ((IFieldsEdit)newFields).AddField(newField);
                    }
                }
            }

            return (IFieldsEdit)newFields;
        }

        /// <summary>
        /// Create a new feature class with the given name in a given workspace from the an argument list
        /// of custom type T objects.
        /// </summary>
        /// <param name="T"></param>
        /// <param name="workspace"></param>
        /// <param name="fds">
        /// If not null, create the feature class in the given dataset.  Otherwise create the feature class
        /// in the given workspace.
        /// </param>
        /// <param name="newFeatureClassName"></param>
        /// <param name="sr"></param>
        /// <param name="ignoreFieldNames">
        /// A list of properties of type T that should not be saved to the new feature class.  This is useful
        /// if, for example, your class contains both world and screen space geometries but the feature class
        /// is only interested in the world space geometry.
        /// </param>
        /// <param name="fieldNameMapping">
        /// A mapping from the name of the property of type T to the new name of the field in the target
        /// feature dataset.  This is useful if the property name contains characters that are are not
        /// valid as fields names in feature datasets.  Any property not in the mapping will use the same name
        /// as the property.
        /// </param>
        /// <param name="features"></param>
        /// <param name="canceller"></param>
        /// <returns>A feature class containing the given objects as rows or null if the operation was cancelled.</returns>
        public static IFeatureClass SaveObjectsToFeatureClass<T>(
            IWorkspace workspace,
            IFeatureDataset fds,
            string newFeatureClassName,
            ISpatialReference sr,
            IEnumerable<string> ignoreFieldNames,
            IDictionary<string, string> fieldNameMapping,
            IEnumerable<T> features,
            ITrackCancel canceller)
        {

            IFieldsEdit newFields = CreateFeatureClassFieldsFromType(typeof(T), sr, ignoreFieldNames, fieldNameMapping);

            IFeatureWorkspace featureWorkspace = workspace as IFeatureWorkspace;

            //  If the feature class exists already, delete it.
            //  The IWorkspace2 interface has the NameExists but otherwise is very unhelpful.
            IWorkspace2 workspace2 = (IWorkspace2)workspace;
            if (workspace2.get_NameExists(esriDatasetType.esriDTFeatureClass, newFeatureClassName))
            {
                try
                {
                    IDataset dataset = (IDataset)featureWorkspace.OpenFeatureClass(newFeatureClassName);
                    dataset.Delete();
                }
                catch (Exception)
                {
                    throw new Exception("Could not delete existing feature class:  " + newFeatureClassName);
                }
            }

            IFeatureClass fc = null;

            //  Retrieve the shape field. Its name is the shape field name we need to pass in
            //  later.
            IField shapeField = ShapeFieldFromFields(newFields);

            if (fds != null)
            {
                IGeoDataset geoDataset = (IGeoDataset)fds;
                ISpatialReference sr2 = geoDataset.SpatialReference;
                if (sr2.FactoryCode != shapeField.GeometryDef.SpatialReference.FactoryCode)
                {
                    throw new Exception(String.Format("Spatial reference of target feature dataset ({0}) is different from spatial reference of feathre class being saved ({1}).",
                        sr2.FactoryCode, shapeField.GeometryDef.SpatialReference.FactoryCode));
                }
                fc = fds.CreateFeatureClass(
                    newFeatureClassName,
                    newFields,
                    null,
                    null,
                    esriFeatureType.esriFTSimple,
                    shapeField.Name,
                    null);
            }
            else
            {
                fc = featureWorkspace.CreateFeatureClass(
                    newFeatureClassName,
                    newFields,
                    null,
                    null,
                    esriFeatureType.esriFTSimple,
                    shapeField.Name,
                    null);
            }

            //  Get all the properties of the class, less the ignored ones, so we can write them out
            //  more easily to the feature class.
            PropertyInfo[] properties = typeof(T).GetProperties(BindingFlags.Public |
                BindingFlags.Instance).Where(prop => ignoreFieldNames == null ||
                !ignoreFieldNames.Contains(prop.Name, StringComparer.OrdinalIgnoreCase)).ToArray();

            int fcOidField = fc.Fields.FindField(fc.OIDFieldName);
            int fcShapeField = fc.Fields.FindField(shapeField.Name);

            foreach (T feature in features)
            {
                if (canceller != null && !canceller.Continue())
                {
                    //  Cleanup.
                    try
                    {
                        IDataset dataset = (IDataset)fc;
                        dataset.Delete();
                    }
                    catch (Exception)
                    {
                    }
                    return null;
                }
                IFeature newFeature = fc.CreateFeature();
                foreach (PropertyInfo prop in properties)
                {
                    //  See if the field is actually geometry.  This is more flexible than
                    //  just looking for the field name "Shape" in the field names, for example.
                    object propValue = prop.GetValue(feature, null);
                    if (propValue is IGeometry)
                    {
                        IClone clone = (IClone)propValue;
                        IGeometry geometry = (IGeometry)clone.Clone();
                        geometry.Project(sr);
                        newFeature.set_Value(fcShapeField, geometry);
                    }
                    else
                    {
                        string newFieldName = null;
                        if (fieldNameMapping == null || !fieldNameMapping.TryGetValue(prop.Name, out newFieldName))
                        {
                            newFieldName = prop.Name;
                        }

                        int fieldIndex = newFeature.Fields.FindField(newFieldName);
                        if (fieldIndex != -1 && fieldIndex != fcOidField && fieldIndex != fcShapeField)
                        {
                            newFeature.set_Value(fieldIndex, propValue);
                        }
                    }
                }

                newFeature.Store();
            }

            return fc;
        }

        /// <summary>
        /// Retrieve all object ids associated with a specific feature class.
        /// </summary>
        /// <param name="fc"></param>
        /// <returns></returns>
        public static HashSet<Int32> FeatureClassAllObjectIds(IFeatureClass fc)
        {
            int oidFieldIdx = fc.Fields.FindField(fc.OIDFieldName);

            HashSet<Int32> allObjectIds = new HashSet<Int32>();

            IFeatureCursor cursor = null;
            try
            {
                cursor = fc.Search(null, true);
                IFeature feature;
                while ((feature = cursor.NextFeature()) != null)
                {
                    allObjectIds.Add(feature.OID);
                }
            }
            finally
            {
                if (cursor != null)
                {
                    if (Marshal.IsComObject(cursor)) Marshal.ReleaseComObject(cursor);
                }
            }

            return allObjectIds;
        }

        public static List<Int32> IFIDSetToList(this IFIDSet set)
        {
            List<Int32> intList = new List<Int32>();
            set.Reset();
            while (true)
            {
                Int32 value;
                set.Next(out value);
                if (value == -1)
                {
                    break;
                }
                intList.Add(value);
            }
            return intList;
        }

        /// <summary>
        /// Transform an ESRI ILongArray into its corresponding light weight .Net structure list.
        /// </summary>
        /// <param name="array"></param>
        /// <returns></returns>
        public static List<Int32> ILongArrayToList(this ILongArray array)
        {
            List<Int32> intList = new List<Int32>(array.Count);
            for(int index = 0; index < array.Count; ++index)
            {
                intList.Add(array.get_Element(index));
            }
            return intList;
        }

        public static IEnvelope GetMapGeoEnvelope(IMap map)
        {
            IActiveView activeView = (IActiveView)map;
            IDisplayTransformation dt = activeView.ScreenDisplay.DisplayTransformation;
            IEnvelope env = dt.FittedBounds;
            env = (IEnvelope)((IClone)env).Clone();

            env.Project(Utility.CreateSpatialReferenceBySRID(4326));
            return env;
        }

        /// <summary>
        /// Create a renderer that displays a full polygon (all points connected).
        /// </summary>
        public static ISimpleRenderer CreateFillRenderer(IRgbColor fillColor, IRgbColor lineColor, double lineWidth)
        {
            ISimpleLineSymbol outlineSymbol = new SimpleLineSymbolClass();
            outlineSymbol.Width = lineWidth;
            outlineSymbol.Color = lineColor;

            IFillSymbol fillSymbol = new SimpleFillSymbolClass();
            fillSymbol.Color = fillColor;
            fillSymbol.Outline = outlineSymbol;

            ISimpleRenderer renderer = new SimpleRendererClass();
            renderer.Symbol = fillSymbol as ISymbol;

            return renderer;
        }

        /// <summary>
        /// Create a renderer that displays a wireframe polygon (outline without fill).
        /// </summary>
        public static ISimpleRenderer CreateOutlineRenderer(Byte red, Byte green, Byte blue, double lineWidth)
        {
            ISimpleFillSymbol fillSymbol = new SimpleFillSymbolClass();
            fillSymbol.Style = esriSimpleFillStyle.esriSFSHollow;

            IRgbColor lineColor = new RgbColorClass();
            lineColor.Red = red;
            lineColor.Green = green;
            lineColor.Blue = blue;

            ISimpleLineSymbol outlineSymbol = new SimpleLineSymbolClass();
            outlineSymbol.Color = lineColor;
            outlineSymbol.Width = lineWidth;
            fillSymbol.Outline = outlineSymbol;

            ISimpleRenderer renderer = new SimpleRendererClass();
            renderer.Symbol = fillSymbol as ISymbol;

            return renderer;
        }

        private static List<Color> brightColors;

        /// <summary>
        /// Use reflection to iterate the set of all named colors in the Drawing
        /// assembly and build a list of the sufficiently "bright" colors to use.
        /// </summary>
        public static List<Color> GenerateBrightColors()
        {
            if (brightColors != null)
            {
                return brightColors;
            }

            brightColors = new List<Color>();

            PropertyInfo[] colors = typeof(Color).GetProperties(BindingFlags.Public | BindingFlags.Static);

            foreach (PropertyInfo color in colors)
            {
                if (color.PropertyType == typeof(Color))
                {
                    Color typedColor = (Color)color.GetValue(null, null);
                    float brightness = typedColor.GetBrightness();
                    if (brightness >= 0.5)
                    {
                        brightColors.Add(typedColor);
                    }
                }
            }

            return brightColors;
        }

        public static void DumpGeometryToStream(IGeometry geometry, TextWriter writer)
        {
            writer.WriteLine("SR:  " + (geometry.SpatialReference == null ? "null" : geometry.SpatialReference.FactoryCode.ToString()));
            writer.WriteLine("Dimension:  " + geometry.Dimension);
            writer.WriteLine("GeometryType:  " + geometry.GeometryType);
            writer.WriteLine("IsEmpty:  " + geometry.IsEmpty);
            IGeometry4 geom4 = geometry as IGeometry4;
            writer.WriteLine("Changed:  " + geom4.Changed);
            writer.WriteLine("Shape:");
            if (geometry is IPoint)
            {
                IPoint point = (IPoint)geometry;
                writer.WriteLine("Point {0},{1}", point.X, point.Y);
            }
            else
            {
                IPointCollection pc = (IPointCollection)geometry;
                IEnumVertex enumVertex = pc.EnumVertices;
                IPoint point;
                int part;
                int index;
                while (true)
                {
                    enumVertex.Next(out point, out part, out index);
                    if (part == -1)
                    {
                        break;
                    }
                    writer.WriteLine("Part {0} Point {1}:  {2},{3}", part, index, point.X, point.Y);
                }
            }

            if (geometry.Envelope != null)
            {
                writer.WriteLine("Envelope:");
                writer.WriteLine("XMin=" + geometry.Envelope.XMin + " XMax=" + geometry.Envelope.XMax);
                writer.WriteLine("YMin=" + geometry.Envelope.YMin + " YMax=" + geometry.Envelope.YMax);
            }
        }

        public static string DumpObjectPropertiesToString(object obj)
        {
            StringBuilder builder = new StringBuilder();

            PropertyInfo[] properties = obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);

            bool first = true;
            foreach (PropertyInfo prop in from pi in properties
                                          orderby pi.Name
                                          select pi)
            {
                if (prop.PropertyType.IsValueType)
                {
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        builder.Append(" ");
                    }
                    builder.Append(prop.Name);
                    builder.Append(":");
                    builder.Append(prop.GetValue(obj, null));
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Get all the known CLR types that a COM object implements.  Restrict the
        /// search to a given array of assemblies.
        /// </summary>
        public static IEnumerable<Type> GetInterfacesImplementedByComObject(object obj, params Assembly[] assemblies)
        {
            //  Get the underlying IUnknown interface of the object
            IntPtr unknown = Marshal.GetIUnknownForObject(obj);

            foreach (Assembly assembly in assemblies)
            {
                //  Loop over all the types defined in the assembly.
                foreach (Type type in assembly.GetTypes())
                {
                    //  Get the interface ID.
                    Guid iid = type.GUID;

                    //  Only examine the interface types that have an associated interface ID.
                    if (iid != Guid.Empty && type.IsInterface)
                    {
                        //  See if the interface is available.
                        IntPtr interfacePtr;
                        Marshal.QueryInterface(unknown, ref iid, out interfacePtr);

                        if (interfacePtr != IntPtr.Zero)
                        {
                            Marshal.Release(interfacePtr);
                            //  Return the discovered type.
                            yield return type;
                        }
                    }
                }
            }

            Marshal.Release(unknown);
        }

        /// <summary>
        /// Returns an enumerable for all layers in the TOC, including layers underneath
        /// groups.
        /// </summary>
        public static IEnumerable<ILayer> EnumerateTOCLayers(IMap map)
        {
            for (int idx = 0; idx < map.LayerCount; ++idx)
            {
                ILayer layer = map.get_Layer(idx);
                IGroupLayer group = layer as IGroupLayer;
                if (group == null)
                {
                    yield return layer;
                }
                else
                {
                    foreach (ILayer group_layer in Utility.EnumerateGroupLayers(group))
                    {
                        yield return group_layer;
                    }
                }
            }
        }

        /// <summary>
        /// Returns an enumerable for all layers in the given group, including layers
        /// within nested groups.
        /// </summary>
        public static IEnumerable<ILayer> EnumerateGroupLayers(IGroupLayer group)
        {
            ICompositeLayer composite = group as ICompositeLayer;
            if (composite == null)
            {
                yield break;
            }
            for (int layer_index = 0; layer_index < composite.Count; layer_index++)
            {
                ILayer layer = composite.get_Layer(layer_index);
                IGroupLayer layer_group = layer as IGroupLayer;
                if (layer_group == null)
                {
                    yield return layer;
                }
                else
                {
                    foreach (ILayer group_layer in Utility.EnumerateGroupLayers(layer_group))
                    {
                        yield return group_layer;
                    }
                }
            }
        }

        /// <summary>
        /// Using enumeration rather than the index, determine if the given map contains the
        /// given object.
        /// </summary>
        public static bool MapHasLayer(IMap map, ILayer layer)
        {
            return Utility
                .FindLayerByType<ILayer>(map)
                .Any(existingLayer => existingLayer == layer);
        }

        /// <summary>
        /// Check if the given map has any layer with the given name and returns its outcome.
        /// </summary>
        public static bool MapHasLayer(IMap map, string name)
        {
            return Utility
                .FindLayerByType<ILayer>(map)
                .Any(layer => String.Compare(layer.Name, name, true) == 0);
        }

        /// <summary>
        /// Returns a list of all layers contained in the given map and which conform
        /// to the provided class type.
        /// </summary>
        public static List<T> FindLayerByType<T>(this IMap map) where T : class
        {
            List<T> layers = new List<T>();

            for (int layerIndex = 0; layerIndex < map.LayerCount; ++layerIndex)
            {
                ILayer mapLayer = map.get_Layer(layerIndex);
                T layer = mapLayer as T;
                if (layer != null)
                {
                    layers.Add(layer);
                }

                IGroupLayer group = mapLayer as IGroupLayer;
                if (group != null)
                {
                    layers.AddRange(FindLayerByType<T>(group));
                }
            }

            return layers;
        }

        /// <summary>
        /// Returns a list of all layers contained in the given group layer
        /// (including other nested group layers) and which conform
        /// to the provided class type.
        /// </summary>
        public static List<T> FindLayerByType<T>(IGroupLayer group) where T: class
        {
            List<T> layers = new List<T>();
            ICompositeLayer composite = group as ICompositeLayer;

            for (int layerIndex = 0; layerIndex < composite.Count; ++layerIndex)
            {
                ILayer compositeLayer = composite.get_Layer(layerIndex);
                T layer = compositeLayer as T;
                if (layer != null)
                {
                    layers.Add(layer);
                }

                IGroupLayer layerGroup = compositeLayer as IGroupLayer;
                if (layerGroup != null)
                {
                    layers.AddRange(FindLayerByType<T>(layerGroup));
                }
            }

            return layers;
        }

        /// <summary>
        /// Returns a the first layer named as given and conforming to the provided
        /// class type.  The method is recursive so will also examine all layers in nested group layers.
        /// If a matching layers was found, it returns the parent group layer
        /// of that layer if any and the index of that layer in its parent list of layers.
        /// </summary>
        public static T FindLayerByNameAndType<T>(IMap map, string layerName, ref IGroupLayer parentGroup, ref int layerIndex) where T : class
        {
            for (int mapIndex = 0; mapIndex < map.LayerCount; ++mapIndex)
            {
                ILayer layer = map.get_Layer(mapIndex);
                if (layer.Name == layerName && layer is T)
                {
                    parentGroup = null;
                    layerIndex = mapIndex;
                    return layer as T;
                }

                IGroupLayer group = layer as IGroupLayer;
                if (group != null)
                {
                    T foundLayer = FindLayerByNameAndType<T>(group, layerName, ref parentGroup, ref layerIndex);
                    if (foundLayer != null)
                    {
                        return foundLayer;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first layer named as given and conforming to the provided class type.
        /// The method is recursive so will also examine all layers in nested group layers.
        /// </summary>
        public static T FindLayerByNameAndType<T>(IMap map, string layerName) where T : class
        {
            IGroupLayer parentGroup = null;
            int layerIndex = 0;
            return FindLayerByNameAndType<T>(map, layerName, ref parentGroup, ref layerIndex);
        }

        /// <summary>
        /// Return the requested layer extension implemented by the provided
        /// layer instance.
        /// </summary>
        public static T GetLayerExtension<T>(this ILayer layer) where T: class
        {
            ILayerExtensions exts = layer as ILayerExtensions;
            if (exts != null)
            {
                for (int extIdx = 0; extIdx < exts.ExtensionCount; ++extIdx)
                {
                    object ext = exts.get_Extension(extIdx);
                    T retVal = ext as T;
                    if (retVal != null)
                    {
                        return retVal;
                    }
                }
            }
            return default(T);
        }

        /// <summary>
        /// Return all layers known by the provided map and implementing a specific
        /// extension type.
        /// </summary>
        /// <param name="map"></param>
        /// <returns></returns>
        public static IEnumerable<ILayer> FindLayerByExtension<T>(IMap map) where T: class
        {
            foreach (ILayer layer in FindLayerByType<ILayer>(map))
            {
                T ext = GetLayerExtension<T>(layer);
                if (ext != null)
                {
                    yield return layer;
                }
            }
        }

        /// <summary>
        /// Returns a list of all layers contained in the given map (or any nested subgroup) and which conform
        /// to the provided class type.  If a matching layers was found and if that layer has a parent group,
        /// that group will be returned via the provided ref parameter.
        /// </summary>
        public static T FindLayerByNameAndType<T>(IGroupLayer groupLayer, string layerName, ref IGroupLayer parentGroup, ref int layerIndex) where T: class
        {
            ICompositeLayer compositeLayer = groupLayer as ICompositeLayer;

            for (int index = 0; index < compositeLayer.Count; ++index)
            {
                ILayer layer = compositeLayer.get_Layer(index);

                if (layer.Name == layerName && layer is T)
                {
                    parentGroup = groupLayer;
                    layerIndex = index;
                    return layer as T;
                }

                IGroupLayer group = layer as IGroupLayer;
                if (group != null)
                {
                    T foundLayer = FindLayerByNameAndType<T>(group, layerName, ref parentGroup, ref layerIndex);
                    if (foundLayer != null)
                    {
                        return foundLayer;
                    }
                }
            }
            return null;
        }
    }
}
