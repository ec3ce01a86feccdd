// Stand-in for the ArcMap application object (ArcObjects' IApplication / IMxApplication as ArcMap hands it to add-ins),
// written for this project from the add-in's callers; not the vendor's code. The ArcMap host program creates one and
// registers on it the add-in's dockable windows, command bars and menus, and extensions.
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;

namespace ESRI.ArcGIS.ArcMapUI
{
    public class MxApplicationClass : IApplication, IMxApplication, IApplicationStatus, IDockableWindowManager
    {
        private readonly Dictionary<string, IExtension> extensions = new Dictionary<string, IExtension>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, DockableWindowClass> windows = new Dictionary<string, DockableWindowClass>(StringComparer.OrdinalIgnoreCase);

        /// <summary>A started ArcMap: a new document, a status bar and the Editor extension ("esriEditor.Editor").</summary>
        public MxApplicationClass()
        {
            MxDocument = new MxDocumentClass();
            StatusBar = new StatusBarClass();
            Editor = new EditorClass(this);
            AddExtension("esriEditor.Editor", Editor);
            Initialized = true;
        }

        public MxDocumentClass MxDocument { get; private set; }
        public EditorClass Editor { get; private set; }
        public IDocument Document { get { return MxDocument; } }
        public IStatusBar StatusBar { get; private set; }
        public int hWnd { get; set; }
        public bool Initialized { get; set; }

        public IExtension FindExtensionByCLSID(IUID extensionCLSID)
        {
            IExtension extension;
            return extensions.TryGetValue(Convert.ToString(extensionCLSID.Value), out extension) ? extension : null;
        }

        public IDockableWindow GetDockableWindow(IUID dockWindowID)
        {
            DockableWindowClass window;
            if (!windows.TryGetValue(Convert.ToString(dockWindowID.Value), out window)) return null;
            window.EnsureCreated();
            return window;
        }

        /// <summary>For the host: registers an extension under its id (a CLSID or ProgID).</summary>
        public void AddExtension(string id, IExtension extension) { extensions[id] = extension; }

        /// <summary>For the host: registers a dockable window under its id; addIn (may be null) is the add-in's
        /// DockableWindow object, also registered for AddIn.FromID, whose content is created when the window is first asked for.</summary>
        public DockableWindowClass AddDockableWindow(string id, ESRI.ArcGIS.Desktop.AddIns.DockableWindow addIn)
        {
            var window = new DockableWindowClass(id, addIn);
            windows[id] = window;
            if (addIn != null) ESRI.ArcGIS.Desktop.AddIns.AddIn.Register(id, addIn);
            return window;
        }

        public IEnumerable<DockableWindowClass> DockableWindows { get { return windows.Values; } }

        /// <summary>For the host: registers a toolbar or menu with its items (command ids, or ids of menus registered before).</summary>
        public CommandBarClass AddCommandBar(string id, params string[] itemIds)
        {
            return ((CommandBarsClass)MxDocument.CommandBars).Register(id, itemIds);
        }
    }
}
