// Stand-in for ESRI ArcObjects (ESRI.ArcGIS.DataSourcesFile and ESRI.ArcGIS.DataSourcesGDB workspace factories),
// written for this project from its callers; not the vendor's code. Data stays in memory, keyed by workspace path.
using System;
using System.IO;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.DataSourcesFile
{
    /// <summary>Shapefile workspaces: a folder; feature class names may carry ".shp".</summary>
    [Guid("A06ADB96-D95C-11D1-AA81-00C04FA33A15")]
    public class ShapefileWorkspaceFactoryClass : WorkspaceFactoryBase
    {
        internal override bool Shapefile { get { return true; } }
    }
}

namespace ESRI.ArcGIS.DataSourcesGDB
{
    /// <summary>File geodatabases: a folder named *.gdb.</summary>
    [Guid("9F6ABD5C-7B8E-4FA5-BC4F-6ECDAB05A701")]
    public class FileGDBWorkspaceFactoryClass : WorkspaceFactoryBase
    {
        internal override string Extension { get { return ".gdb"; } }
    }

    [Guid("9F6ABD5C-7B8E-4FA5-BC4F-6ECDAB05A702")]
    public class InMemoryWorkspaceFactoryClass : WorkspaceFactoryBase
    {
        public override IWorkspaceName Create(string workspaceDirectory, string name, IPropertySet connectionProperties, int hWnd)
        {
            return new WorkspaceNameClass(new WorkspaceClass(this, "", false), name);
        }

        public override IWorkspace OpenFromFile(string fileName, int hWnd)
        {
            throw new NotSupportedException("An in-memory workspace is created, not opened from a file.");
        }
    }

    /// <summary>Scratch file geodatabases under the temp folder.</summary>
    [Guid("9F6ABD5C-7B8E-4FA5-BC4F-6ECDAB05A703")]
    public class FileGDBScratchWorkspaceFactoryClass : IScratchWorkspaceFactory, IScratchWorkspaceFactory2
    {
        public IWorkspace DefaultScratchWorkspace { get { return Open("scratch.gdb"); } }
        public IWorkspace CreateNewScratchWorkspace() { return Open("scratch" + Guid.NewGuid().ToString("N") + ".gdb"); }

        private static IWorkspace Open(string name)
        {
            string path = Path.Combine(Path.GetTempPath(), "ArcObjectsStandIn", name);
            Directory.CreateDirectory(path);
            return new FileGDBWorkspaceFactoryClass().OpenFromFile(path, 0);
        }
    }
}
