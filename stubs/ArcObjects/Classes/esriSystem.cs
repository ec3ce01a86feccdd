// Stand-in for ESRI ArcObjects (ESRI.ArcGIS.esriSystem classes), written for this project from its callers; not the vendor's code.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ESRI.ArcGIS.esriSystem
{
    [ComImport, Guid("5B2C7F1E-3D4A-4C61-9E0B-2A8F6D71C301"), CoClass(typeof(UIDClass))]
    public interface UID : IUID { }

    [Guid("5B2C7F1E-3D4A-4C61-9E0B-2A8F6D71C302")]
    public class UIDClass : UID, IUID
    {
        /// <summary>
        /// Any value is stored unchecked, whereas ArcObjects rejects a string that is neither a
        /// GUID nor a registered ProgID.
        /// </summary>
        public object Value { get; set; }
    }

    [Guid("5B2C7F1E-3D4A-4C61-9E0B-2A8F6D71C303")]
    public class PropertySetClass : IPropertySet
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public void SetProperty(string name, object value) { properties[name] = value; }

        public object GetProperty(string name)
        {
            object value;
            return properties.TryGetValue(name, out value) ? value : null;
        }
    }
}
