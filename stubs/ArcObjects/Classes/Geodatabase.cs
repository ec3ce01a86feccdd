// Stand-in for ESRI ArcObjects (ESRI.ArcGIS.Geodatabase classes), written for this project from its callers; not the vendor's code.
// Workspaces hold feature classes in memory: fields, features, cursors, a simple where-clause evaluator, and the
// change tracking of an edit session (inserted, updated and deleted OIDs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Geodatabase
{
    [Guid("8E5FAC4B-6A7D-4F94-AB3E-5DBC9AA4F601")]
    public class FieldClass : IField, IFieldEdit, IFieldEdit2
    {
        private bool? isNullable;
        public string Name { get; private set; }
        public esriFieldType Type { get; private set; }
        public IGeometryDef GeometryDef { get; private set; }
        public int Length { get; private set; }
        public object DefaultValue { get; private set; }
        public bool IsNullable { get { return isNullable ?? Type != esriFieldType.esriFieldTypeOID; } }
        public bool Required { get { return Type == esriFieldType.esriFieldTypeOID || Type == esriFieldType.esriFieldTypeGeometry; } }
        public string Name_2 { set { Name = value; } }
        public esriFieldType Type_2 { set { Type = value; } }
        public int Length_2 { set { Length = value; } }
        public bool IsNullable_2 { set { isNullable = value; } }
        public object DefaultValue_2 { set { DefaultValue = value; } }
        public IGeometryDef GeometryDef_2 { set { GeometryDef = value; } }
    }

    [Guid("8E5FAC4B-6A7D-4F94-AB3E-5DBC9AA4F602")]
    public class FieldsClass : IFields, IFieldsEdit
    {
        private readonly List<IField> fields = new List<IField>();
        public int FieldCount { get { return fields.Count; } }

        public int FieldCount_2
        {
            set
            {
                while (fields.Count < value) fields.Add(null);
                if (fields.Count > value) fields.RemoveRange(value, fields.Count - value);
            }
        }

        public IField get_Field(int index) { return fields[index]; }
        public void set_Field(int index, IField field) { fields[index] = field; }
        public void AddField(IField field) { fields.Add(field); }
        public int FindField(string name) { return fields.FindIndex(f => f != null && string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)); }
    }

    [Guid("8E5FAC4B-6A7D-4F94-AB3E-5DBC9AA4F603")]
    public class GeometryDefClass : IGeometryDef, IGeometryDefEdit
    {
        public ISpatialReference SpatialReference { get; private set; }
        public esriGeometryType GeometryType { get; private set; }
        public esriGeometryType GeometryType_2 { set { GeometryType = value; } }
        public ISpatialReference SpatialReference_2 { set { SpatialReference = value; } }
    }

    [Guid("8E5FAC4B-6A7D-4F94-AB3E-5DBC9AA4F604")]
    public class QueryFilterClass : IQueryFilter
    {
        public string WhereClause { get; set; }
    }

    /// <summary>
    /// Evaluates where clauses of the forms the callers write: comparisons (=, &lt;&gt;, !=, &lt;, &gt;, &lt;=, &gt;=) of
    /// fields, numbers and quoted strings, IN lists, IS [NOT] NULL, NOT, AND, OR and parentheses.
    /// </summary>
    internal class WhereClause
    {
        private static readonly Regex Token = new Regex(@"\s*(?:('(?:[^']|'')*')|(\d+(?:\.\d+)?)|(<>|!=|<=|>=|=|<|>|\(|\)|,|-)|([A-Za-z_][A-Za-z0-9_.]*))");
        private readonly List<string> tokens = new List<string>();
        private readonly IFields fields;
        private int pos;

        private WhereClause(string clause, IFields fields)
        {
            this.fields = fields;
            int at = 0;
            clause = clause.TrimEnd();
            while (at < clause.Length)
            {
                var m = Token.Match(clause, at);
                if (!m.Success || m.Index != at) throw new ArgumentException("Invalid where clause: " + clause);
                tokens.Add(m.Value.Trim());
                at += m.Length;
            }
        }

        internal static Func<object[], bool> Compile(string clause, IFields fields)
        {
            if (string.IsNullOrWhiteSpace(clause)) return v => true;
            var parser = new WhereClause(clause, fields);
            var result = parser.Or();
            if (parser.pos != parser.tokens.Count) throw new ArgumentException("Invalid where clause: " + clause);
            return result;
        }

        private bool Is(string word) { return pos < tokens.Count && string.Equals(tokens[pos], word, StringComparison.OrdinalIgnoreCase); }
        private string Take() { if (pos >= tokens.Count) throw new ArgumentException("Where clause ends early"); return tokens[pos++]; }

        private void Expect(string word)
        {
            if (!Is(word)) throw new ArgumentException("Expected " + word + " in where clause");
            pos++;
        }

        private Func<object[], bool> Or()
        {
            var left = And();
            while (Is("OR")) { pos++; var a = left; var b = And(); left = v => a(v) || b(v); }
            return left;
        }

        private Func<object[], bool> And()
        {
            var left = Not();
            while (Is("AND")) { pos++; var a = left; var b = Not(); left = v => a(v) && b(v); }
            return left;
        }

        private Func<object[], bool> Not()
        {
            if (Is("NOT")) { pos++; var inner = Not(); return v => !inner(v); }
            if (Is("(")) { pos++; var inner = Or(); Expect(")"); return inner; }
            var left = Operand();
            bool negate = false;
            if (Is("IS"))
            {
                pos++;
                if (Is("NOT")) { pos++; negate = true; }
                Expect("NULL");
                return v => (left(v) == null) != negate;
            }
            if (Is("NOT")) { pos++; negate = true; }
            if (Is("IN"))
            {
                pos++;
                Expect("(");
                var items = new List<Func<object[], object>>();
                while (!Is(")")) { items.Add(Operand()); if (Is(",")) pos++; }
                pos++;
                return v => items.Any(i => Compare(left(v), i(v)) == 0) != negate;
            }
            string op = Take();
            var right = Operand();
            return v =>
            {
                int? c = Compare(left(v), right(v));
                if (c == null) return false;
                switch (op)
                {
                    case "=": return c == 0;
                    case "<>": case "!=": return c != 0;
                    case "<": return c < 0;
                    case ">": return c > 0;
                    case "<=": return c <= 0;
                    case ">=": return c >= 0;
                    // ArcObjects geodatabases accept LIKE, but this stub takes it as an operator
                    // token. A clause such as "NAME LIKE 'A%'" therefore compiles, and the
                    // ArgumentException is only thrown when a row is tested. A row whose field
                    // value is null returns false before the switch is reached, so it raises no
                    // error.
                    default: throw new ArgumentException("Unknown operator " + op);
                }
            };
        }

        private Func<object[], object> Operand()
        {
            string t = Take();
            if (t == "-") { double n = -double.Parse(Take(), CultureInfo.InvariantCulture); return v => n; }
            if (t.StartsWith("'")) { string s = t.Substring(1, t.Length - 2).Replace("''", "'"); return v => s; }
            if (char.IsDigit(t[0])) { double n = double.Parse(t, CultureInfo.InvariantCulture); return v => n; }
            int index = fields.FindField(t);
            if (index < 0) throw new ArgumentException("Unknown field in where clause: " + t);
            return v => v[index] is DBNull ? null : v[index];
        }

        private static int? Compare(object a, object b)
        {
            if (a == null || b == null) return null;
            if (a is string || b is string)
                return string.CompareOrdinal(Convert.ToString(a, CultureInfo.InvariantCulture), Convert.ToString(b, CultureInfo.InvariantCulture));
            return Convert.ToDouble(a, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(b, CultureInfo.InvariantCulture));
        }
    }

    /// <summary>A feature class held in memory by its workspace; rows are value arrays keyed by OID.</summary>
    public class FeatureClassImpl : IFeatureClass, IObjectClass, IDataset, IGeoDataset, ITable, IFeatureClassManage
    {
        internal SortedDictionary<int, object[]> Rows = new SortedDictionary<int, object[]>();
        internal int NextOid = 1;
        internal readonly int OidIndex;
        internal readonly int ShapeIndex;
        private readonly FieldsClass fields = new FieldsClass();

        internal FeatureClassImpl(WorkspaceClass workspace, string name, IFields sourceFields, string shapeFieldName)
        {
            Workspace = workspace;
            Name = name;
            for (int i = 0; i < sourceFields.FieldCount; i++) fields.AddField(sourceFields.get_Field(i));
            OidIndex = Enumerable.Range(0, fields.FieldCount).FirstOrDefault(i => fields.get_Field(i).Type == esriFieldType.esriFieldTypeOID, -1);
            if (OidIndex < 0)
            {
                fields.AddField(new FieldClass { Name_2 = "OBJECTID", Type_2 = esriFieldType.esriFieldTypeOID });
                OidIndex = fields.FieldCount - 1;
            }
            ShapeIndex = fields.FindField(shapeFieldName ?? "");
            if (ShapeIndex < 0) ShapeIndex = Enumerable.Range(0, fields.FieldCount).FirstOrDefault(i => fields.get_Field(i).Type == esriFieldType.esriFieldTypeGeometry, -1);
        }

        public WorkspaceClass Workspace { get; private set; }
        public string Name { get; private set; }
        public string AliasName { get { return Name; } }
        public IFields Fields { get { return fields; } }
        public string OIDFieldName { get { return fields.get_Field(OidIndex).Name; } }
        public int FindField(string name) { return fields.FindField(name); }

        public ISpatialReference SpatialReference
        {
            get { return ShapeIndex < 0 || fields.get_Field(ShapeIndex).GeometryDef == null ? null : fields.get_Field(ShapeIndex).GeometryDef.SpatialReference; }
        }

        internal object[] NewRow() { return Enumerable.Repeat((object)DBNull.Value, fields.FieldCount).ToArray(); }

        internal object[] Copy(object[] values) { return values.Select(v => v is IClone ? ((IClone)v).Clone() : v).ToArray(); }

        internal int AddRow(object[] values)
        {
            int oid = NextOid++;
            values[OidIndex] = oid;
            Rows[oid] = values;
            Workspace.Inserted(this, oid);
            return oid;
        }

        public IFeature CreateFeature()
        {
            int oid = AddRow(NewRow());
            return new FeatureImpl(this, oid, Copy(Rows[oid]), true);
        }

        public IFeatureBuffer CreateFeatureBuffer() { return new FeatureImpl(this, -1, NewRow(), false); }
        /// <summary>
        /// The useBuffering argument is ignored in this stub. Each InsertFeature call adds its row
        /// to the class at once, whereas ArcObjects may hold buffered inserts until Flush is
        /// called.
        /// </summary>
        public IFeatureCursor Insert(bool useBuffering) { return new FeatureCursor(this, new List<int>()); }
        /// <summary>
        /// The recycling argument is ignored in this stub. Every NextFeature call returns a new
        /// FeatureImpl over a fresh copy of the row, whereas ArcObjects with recycling set to true
        /// hands back the same feature object each time.
        /// </summary>
        public IFeatureCursor Search(IQueryFilter filter, bool recycling) { return new FeatureCursor(this, Select(filter)); }
        public IFeatureCursor Update(IQueryFilter filter, bool recycling) { return new FeatureCursor(this, Select(filter)); }

        internal List<int> Select(IQueryFilter filter)
        {
            var match = WhereClause.Compile(filter == null ? null : filter.WhereClause, fields);
            return Rows.Where(kv => match(kv.Value)).Select(kv => kv.Key).ToList();
        }

        public IFeature GetFeature(int ID)
        {
            object[] values;
            if (!Rows.TryGetValue(ID, out values)) throw new COMException("No feature with OID " + ID + " in " + Name);
            return new FeatureImpl(this, ID, Copy(values), false);
        }

        public void DeleteSearchedRows(IQueryFilter queryFilter)
        {
            foreach (int oid in Select(queryFilter)) DeleteRow(oid);
        }

        internal void DeleteRow(int oid)
        {
            object[] values;
            if (Rows.TryGetValue(oid, out values) && Rows.Remove(oid)) Workspace.Deleted(this, oid, values);
        }

        internal void StoreRow(FeatureImpl feature, object[] values)
        {
            object[] stored;
            if (!Rows.TryGetValue(feature.OID, out stored)) throw new COMException("Feature " + feature.OID + " no longer exists in " + Name);
            var changed = Enumerable.Range(0, values.Length).Where(i => !Same(stored[i], values[i])).ToList();
            Rows[feature.OID] = Copy(values);
            Workspace.Updated(this, feature.OID, changed, stored);
        }

        private static bool Same(object a, object b)
        {
            if (a is GeometryBase && b is GeometryBase) return ((GeometryBase)a).Signature() == ((GeometryBase)b).Signature();
            return Equals(a, b);
        }

        /// <summary>Converts a value to the field's type, as the geodatabase stores it.</summary>
        internal object ConvertValue(int index, object value)
        {
            if (value == null || value is DBNull) return DBNull.Value;
            var c = CultureInfo.InvariantCulture;
            switch (fields.get_Field(index).Type)
            {
                case esriFieldType.esriFieldTypeSmallInteger: return Convert.ToInt16(value, c);
                case esriFieldType.esriFieldTypeInteger:
                case esriFieldType.esriFieldTypeOID: return Convert.ToInt32(value, c);
                case esriFieldType.esriFieldTypeSingle: return Convert.ToSingle(value, c);
                case esriFieldType.esriFieldTypeDouble: return Convert.ToDouble(value, c);
                case esriFieldType.esriFieldTypeDate: return Convert.ToDateTime(value, c);
                case esriFieldType.esriFieldTypeString: return Convert.ToString(value, c);
                case esriFieldType.esriFieldTypeGUID: return value is Guid ? ((Guid)value).ToString("B").ToUpperInvariant() : value.ToString();
                case esriFieldType.esriFieldTypeGeometry: return (IGeometry)value;
                default: return value;
            }
        }

        public void Delete() { Workspace.Remove(this); }
        /// <summary>
        /// This is an empty body in the stub, so nothing is recalculated. In ArcObjects,
        /// UpdateExtent recomputes the feature class extent from its features.
        /// </summary>
        public void UpdateExtent() { }
    }

    internal static class EnumerableExtensions
    {
        internal static int FirstOrDefault(this IEnumerable<int> source, Func<int, bool> predicate, int fallback)
        {
            foreach (int i in source) if (predicate(i)) return i;
            return fallback;
        }
    }

    internal class FeatureImpl : IFeature, IObject, IRow, IFeatureBuffer, IRowSubtypes
    {
        private readonly FeatureClassImpl featureClass;
        internal readonly object[] Values;
        internal bool IsNew;

        internal FeatureImpl(FeatureClassImpl featureClass, int oid, object[] values, bool isNew)
        {
            this.featureClass = featureClass;
            OID = oid;
            Values = values;
            IsNew = isNew;
        }

        public int OID { get; private set; }
        public IFields Fields { get { return featureClass.Fields; } }
        public IObjectClass Class { get { return featureClass; } }
        public object get_Value(int index) { return Values[index]; }
        public void set_Value(int index, object value) { Values[index] = featureClass.ConvertValue(index, value); }

        public IGeometry Shape
        {
            get { return featureClass.ShapeIndex < 0 ? null : Values[featureClass.ShapeIndex] as IGeometry; }
            set { set_Value(featureClass.ShapeIndex, value); }
        }

        public IGeometry ShapeCopy { get { return Shape == null ? null : (IGeometry)((IClone)Shape).Clone(); } }

        public void Store()
        {
            featureClass.Workspace.Raise(IsNew ? "created" : "changed", this);
            featureClass.StoreRow(this, Values);
            IsNew = false;
        }

        public void Delete()
        {
            featureClass.Workspace.Raise("deleted", this);
            featureClass.DeleteRow(OID);
        }

        public void InitDefaultValues()
        {
            for (int i = 0; i < Values.Length; i++)
            {
                var field = Fields.get_Field(i) as FieldClass;
                if (field != null && field.DefaultValue != null) set_Value(i, field.DefaultValue);
            }
        }
    }

    internal class FeatureCursor : IFeatureCursor
    {
        private readonly FeatureClassImpl featureClass;
        private readonly List<int> oids;
        private int next;

        internal FeatureCursor(FeatureClassImpl featureClass, List<int> oids) { this.featureClass = featureClass; this.oids = oids; }

        public IFeature NextFeature()
        {
            while (next < oids.Count)
            {
                object[] values;
                int oid = oids[next++];
                if (featureClass.Rows.TryGetValue(oid, out values)) return new FeatureImpl(featureClass, oid, featureClass.Copy(values), false);
            }
            return null;
        }

        public object InsertFeature(IFeatureBuffer buffer) { return featureClass.AddRow(featureClass.Copy(((FeatureImpl)buffer).Values)); }
        /// <summary>
        /// This is an empty body in the stub. InsertFeature has already stored every row, so there
        /// is nothing to write. In ArcObjects, Flush writes any inserts still held in the cursor's
        /// buffer.
        /// </summary>
        public void Flush() { }
    }

    internal class EnumDataset : IEnumDataset
    {
        private readonly List<IDataset> items;
        private int next;
        internal EnumDataset(List<IDataset> items) { this.items = items; }
        public void Reset() { next = 0; }
        public IDataset Next() { return next < items.Count ? items[next++] : null; }
    }

    internal class FIDSet : IFIDSet
    {
        private readonly List<int> ids;
        private int next;
        internal FIDSet(IEnumerable<int> ids) { this.ids = ids.ToList(); }
        public void Reset() { next = 0; }
        public void Next(out int ID) { ID = next < ids.Count ? ids[next++] : -1; }
    }

    internal class LongArray : ILongArray
    {
        private readonly List<int> items;
        internal LongArray(IEnumerable<int> items) { this.items = items.ToList(); }
        public int Count { get { return items.Count; } }
        public int get_Element(int index) { return items[index]; }
    }

    /// <summary>What an edit session changed in one feature class.</summary>
    internal class ClassChanges
    {
        internal readonly SortedSet<int> Inserted = new SortedSet<int>();
        internal readonly SortedSet<int> Deleted = new SortedSet<int>();
        internal readonly SortedDictionary<int, SortedSet<int>> Updated = new SortedDictionary<int, SortedSet<int>>();
        internal readonly Dictionary<int, object[]> Originals = new Dictionary<int, object[]>();
    }

    internal class DataChanges : IDataChangesEx
    {
        private readonly WorkspaceClass workspace;
        internal DataChanges(WorkspaceClass workspace) { this.workspace = workspace; }

        public IFIDSet get_ChangedIDs(string className, esriDifferenceType dtype)
        {
            var changes = workspace.ChangesOf(className);
            if (dtype == esriDifferenceType.esriDifferenceTypeInsert) return new FIDSet(changes.Inserted);
            if (dtype == esriDifferenceType.esriDifferenceTypeDeleteNoChange) return new FIDSet(changes.Deleted);
            return new FIDSet(changes.Updated.Keys);
        }

        public IDifferenceCursorEx ExtractEx(string className, esriDifferenceType dtype)
        {
            var changes = workspace.ChangesOf(className);
            var featureClass = (FeatureClassImpl)workspace.OpenFeatureClass(className);
            if (dtype != esriDifferenceType.esriDifferenceTypeUpdateNoChange)
                return new DifferenceCursor((dtype == esriDifferenceType.esriDifferenceTypeInsert ? changes.Inserted : changes.Deleted)
                    .Select(oid => new Tuple<int, IRow, IRow, ILongArray>(oid, null, null, null)));
            return new DifferenceCursor(changes.Updated.Select(kv => new Tuple<int, IRow, IRow, ILongArray>(kv.Key,
                new FeatureImpl(featureClass, kv.Key, changes.Originals[kv.Key], false),
                featureClass.Rows.ContainsKey(kv.Key) ? (IRow)featureClass.GetFeature(kv.Key) : null,
                new LongArray(kv.Value))));
        }
    }

    internal class DifferenceCursor : IDifferenceCursorEx
    {
        private readonly List<Tuple<int, IRow, IRow, ILongArray>> items;
        private int next;
        internal DifferenceCursor(IEnumerable<Tuple<int, IRow, IRow, ILongArray>> items) { this.items = items.ToList(); }

        public void Next(out int OID, out IRow sourceRow, out IRow differenceRow, out ILongArray fieldIndices)
        {
            if (next >= items.Count) { OID = -1; sourceRow = null; differenceRow = null; fieldIndices = null; return; }
            var item = items[next++];
            OID = item.Item1; sourceRow = item.Item2; differenceRow = item.Item3; fieldIndices = item.Item4;
        }
    }

    /// <summary>
    /// A workspace holding feature classes in memory. Between StartEditSession and StopEditSession it records
    /// inserted, updated (with the changed field indexes) and deleted OIDs, raises ObjectCreated / ObjectChanged /
    /// ObjectDeleted when features are stored or deleted, and StopEditSession(false) restores the rows.
    /// </summary>
    public class WorkspaceClass : IWorkspace, IWorkspace2, IFeatureWorkspace, IWorkspaceEdit2
    {
        private readonly List<FeatureClassImpl> classes = new List<FeatureClassImpl>();
        private readonly bool shapefile;
        private Dictionary<string, ClassChanges> changes;
        private Dictionary<FeatureClassImpl, Tuple<SortedDictionary<int, object[]>, int>> snapshots;

        internal WorkspaceClass(IWorkspaceFactory factory, string pathName, bool shapefile)
        {
            WorkspaceFactory = factory;
            PathName = pathName;
            this.shapefile = shapefile;
        }

        public IWorkspaceFactory WorkspaceFactory { get; private set; }
        public string PathName { get; private set; }
        public bool IsBeingEdited { get { return changes != null; } }
        public event Action<IObject> ObjectCreated;
        public event Action<IObject> ObjectChanged;
        public event Action<IObject> ObjectDeleted;

        private FeatureClassImpl Find(string name)
        {
            if (shapefile && name.EndsWith(".shp", StringComparison.OrdinalIgnoreCase)) name = name.Substring(0, name.Length - 4);
            return classes.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public IFeatureClass OpenFeatureClass(string name)
        {
            return Find(name) ?? throw new COMException("Feature class not found: " + name);
        }

        public IFeatureClass CreateFeatureClass(string name, IFields fields, IUID CLSID, IUID EXTCLSID, esriFeatureType featureType, string shapeFieldName, string configKeyword)
        {
            if (Find(name) != null) throw new COMException("Feature class already exists: " + name);
            if (shapefile && name.EndsWith(".shp", StringComparison.OrdinalIgnoreCase)) name = name.Substring(0, name.Length - 4);
            var featureClass = new FeatureClassImpl(this, name, fields, shapeFieldName);
            classes.Add(featureClass);
            return featureClass;
        }

        /// <summary>
        /// The datasetType argument is ignored in this stub, so every feature class in the
        /// workspace is listed. ArcObjects returns only the datasets of the requested type.
        /// </summary>
        public IEnumDataset get_Datasets(esriDatasetType datasetType) { return new EnumDataset(classes.Cast<IDataset>().ToList()); }
        /// <summary>
        /// The datasetType argument is ignored here as well, so any feature class with a matching
        /// name, checked case-insensitively and without .shp for shapefiles, counts as existing.
        /// </summary>
        public bool get_NameExists(esriDatasetType datasetType, string name) { return Find(name) != null; }
        internal void Remove(FeatureClassImpl featureClass) { classes.Remove(featureClass); }

        public void StartEditSession()
        {
            changes = new Dictionary<string, ClassChanges>(StringComparer.OrdinalIgnoreCase);
            snapshots = classes.ToDictionary(c => c, c => Tuple.Create(new SortedDictionary<int, object[]>(c.Rows), c.NextOid));
        }

        public void StopEditSession(bool saveEdits)
        {
            if (!saveEdits && snapshots != null)
                foreach (var kv in snapshots) { kv.Key.Rows = kv.Value.Item1; kv.Key.NextOid = kv.Value.Item2; }
            changes = null;
            snapshots = null;
        }

        /// <summary>
        /// The editChangeType argument is ignored in this stub. The changes returned always cover
        /// the whole edit session, whereas ArcObjects can also limit them to the current edit
        /// operation.
        /// </summary>
        public IDataChangesEx get_EditDataChanges(esriEditDataChangesType editChangeType) { return new DataChanges(this); }

        internal ClassChanges ChangesOf(string className)
        {
            ClassChanges result;
            if (changes == null) return new ClassChanges();
            if (!changes.TryGetValue(className, out result)) changes[className] = result = new ClassChanges();
            return result;
        }

        internal void Raise(string kind, IObject feature)
        {
            if (!IsBeingEdited) return;
            var handler = kind == "created" ? ObjectCreated : kind == "changed" ? ObjectChanged : ObjectDeleted;
            if (handler != null) handler(feature);
        }

        internal void Inserted(FeatureClassImpl featureClass, int oid)
        {
            if (IsBeingEdited) ChangesOf(featureClass.Name).Inserted.Add(oid);
        }

        internal void Updated(FeatureClassImpl featureClass, int oid, List<int> changedFields, object[] original)
        {
            if (!IsBeingEdited || changedFields.Count == 0) return;
            var log = ChangesOf(featureClass.Name);
            if (log.Inserted.Contains(oid)) return;
            if (!log.Updated.ContainsKey(oid)) { log.Updated[oid] = new SortedSet<int>(); log.Originals[oid] = original; }
            log.Updated[oid].UnionWith(changedFields);
        }

        internal void Deleted(FeatureClassImpl featureClass, int oid, object[] original)
        {
            if (!IsBeingEdited) return;
            var log = ChangesOf(featureClass.Name);
            if (log.Inserted.Remove(oid)) return;
            log.Updated.Remove(oid);
            log.Deleted.Add(oid);
        }
    }

    [Guid("8E5FAC4B-6A7D-4F94-AB3E-5DBC9AA4F605")]
    public class WorkspaceNameClass : IWorkspaceName, IName
    {
        private readonly IWorkspaceFactory factory;
        private IWorkspace workspace;

        /// <summary>Names a file-based workspace; Open() opens it through the factory.</summary>
        public WorkspaceNameClass(IWorkspaceFactory factory, string pathName) { this.factory = factory; NameString = pathName; }
        internal WorkspaceNameClass(IWorkspace workspace, string nameString) { this.workspace = workspace; NameString = nameString; }

        public string NameString { get; private set; }
        public object Open() { return workspace ?? (workspace = factory.OpenFromFile(NameString, 0)); }
    }

    /// <summary>
    /// Opens a workspace per folder (the same object for the same path, so its data lasts for the process);
    /// Create makes the folder on disk. GetClassID gives the factory class's CLSID.
    /// </summary>
    public abstract class WorkspaceFactoryBase : IWorkspaceFactory, IWorkspaceFactory2
    {
        private static readonly Dictionary<string, WorkspaceClass> Opened = new Dictionary<string, WorkspaceClass>();
        internal virtual bool Shapefile { get { return false; } }
        internal virtual string Extension { get { return ""; } }

        public IUID GetClassID() { return new UIDClass { Value = GetType().GUID.ToString("B").ToUpperInvariant() }; }

        public virtual IWorkspace OpenFromFile(string fileName, int hWnd)
        {
            if (!Directory.Exists(fileName)) throw new COMException("Workspace does not exist: " + fileName);
            string key = GetType().Name + "|" + Path.GetFullPath(fileName).TrimEnd(Path.DirectorySeparatorChar);
            lock (Opened)
            {
                WorkspaceClass workspace;
                if (!Opened.TryGetValue(key, out workspace))
                    Opened[key] = workspace = new WorkspaceClass(this, Path.GetFullPath(fileName).TrimEnd(Path.DirectorySeparatorChar), Shapefile);
                return workspace;
            }
        }

        public virtual IWorkspaceName Create(string workspaceDirectory, string name, IPropertySet connectionProperties, int hWnd)
        {
            if (!name.EndsWith(Extension, StringComparison.OrdinalIgnoreCase)) name += Extension;
            string path = Path.Combine(workspaceDirectory, name);
            Directory.CreateDirectory(path);
            return new WorkspaceNameClass(this, path);
        }
    }
}
