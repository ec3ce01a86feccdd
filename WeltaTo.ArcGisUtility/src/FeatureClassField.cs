/*
 * Plain settings bag for one geodatabase field: name, type, length, default value and nullability,
 * with nullability on unless cleared.
 */
using ESRI.ArcGIS.Geodatabase;

namespace WeltaTo.ArcGisUtility
{
    public class FeatureClassField
    {
        public string Name { get; set; }
        public esriFieldType FieldType { get; set; }
        public bool IsNullable { get; set; }
        public object DefaultValue { get; set; }
        public int Length { get; set; }

        public FeatureClassField()
        {
            IsNullable = true;
        }
    }
}
