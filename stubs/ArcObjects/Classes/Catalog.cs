// Stand-in for ESRI ArcObjects (ESRI.ArcGIS.Catalog and ESRI.ArcGIS.CatalogUI classes: the catalog's save dialog, its
// feature class filter and the location it returns), written for this project from its callers; not the vendor's code.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.Catalog
{
    [Guid("898AA8B8-183C-4A53-B51B-82B59D460A2B")]
    public class GxFilterFeatureClassesClass : IGxObjectFilter { }

    /// <summary>A folder or file geodatabase in the catalog. A geodatabase's name is a workspace name; a folder's is a
    /// plain name whose NameString is its path, which the add-in opens as a shapefile workspace.</summary>
    public class GxObjectClass : IGxObject, IName
    {
        public GxObjectClass(string fullName) { FullName = fullName; }

        public string FullName { get; private set; }
        public string NameString { get { return FullName; } }

        public IName InternalObjectName
        {
            get
            {
                return FullName.EndsWith(".gdb", StringComparison.OrdinalIgnoreCase)
                    ? new WorkspaceNameClass(new FileGDBWorkspaceFactoryClass(), FullName)
                    : (IName)this;
            }
        }

        public object Open() { return new ShapefileWorkspaceFactoryClass().OpenFromFile(FullName, 0); }
    }
}

namespace ESRI.ArcGIS.CatalogUI
{
    /// <summary>
    /// The catalog dialog. There is no user here to browse: DoModalSave answers with the location and name that the host
    /// (or a test) put in NextSaveLocation / NextSaveName, and is cancelled when NextSaveLocation is null.
    /// </summary>
    [Guid("4777EA92-55AE-4E4A-B35F-47C5D3FC4336")]
    public class GxDialogClass : IGxDialog, IGxObjectFilterCollection
    {
        public static string NextSaveLocation { get; set; }
        public static string NextSaveName { get; set; }

        public List<IGxObjectFilter> Filters = new List<IGxObjectFilter>();
        public IGxObject FinalLocation { get; private set; }
        public string Name { get; set; }

        public void AddFilter(IGxObjectFilter filter, bool defaultFilter) { Filters.Add(filter); }

        public bool DoModalSave(int parentWindow)
        {
            if (NextSaveLocation == null) return false;
            FinalLocation = new GxObjectClass(NextSaveLocation);
            Name = NextSaveName ?? Name;
            return true;
        }
    }
}
