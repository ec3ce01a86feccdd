// Stand-in for the ArcGIS Desktop add-in framework (ESRI.ArcGIS.Desktop.AddIns: the base classes of an add-in's startup
// object, buttons, extensions and dockable windows), written for this project from its callers; not the vendor's code.
// The ArcMap host creates the add-in objects and drives them through the public methods marked "for the host".
using System;
using System.Collections.Generic;

namespace ESRI.ArcGIS.Desktop.AddIns
{
    /// <summary>Marks the add-in class that ArcMap creates first and initializes with the application as hook.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class StartupObjectAttribute : Attribute { }

    public abstract class AddInEntryPoint
    {
        protected virtual bool Initialize(object hook) { return true; }
        protected virtual void Shutdown() { }

        /// <summary>For the host: loads the add-in into the application given as hook.</summary>
        public bool Load(object hook) { return Initialize(hook); }

        /// <summary>For the host: unloads the add-in.</summary>
        public void Unload() { Shutdown(); }
    }

    public abstract class Button
    {
        public bool Enabled { get; set; } = true;
        public bool Checked { get; set; }

        protected virtual void OnClick() { }
        protected virtual void OnUpdate() { }

        /// <summary>For the host: the user clicks the button.</summary>
        public void Click() { OnClick(); }

        /// <summary>For the host: ArcMap's periodic update of the button's state.</summary>
        public void Update() { OnUpdate(); }
    }

    public abstract class Extension
    {
        protected virtual void OnStartup() { }
        protected virtual void OnShutdown() { }

        /// <summary>For the host: the extension is loaded.</summary>
        public void Startup() { OnStartup(); }

        /// <summary>For the host: ArcMap closes.</summary>
        public void Shutdown() { OnShutdown(); }
    }

    public abstract class DockableWindow : IDisposable
    {
        protected virtual IntPtr OnCreateChild() { return IntPtr.Zero; }
        protected virtual void Dispose(bool disposing) { }

        /// <summary>Called by the application the first time the window is asked for: the window's content.</summary>
        internal IntPtr CreateChild() { return OnCreateChild(); }

        public void Dispose() { Dispose(true); }
    }

    public static class AddIn
    {
        private static readonly Dictionary<string, object> instances = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>For the host: registers the add-in object it created for the id declared in Config.esriAddinX.</summary>
        public static void Register(string id, object instance) { instances[id] = instance; }

        public static T FromID<T>(string id) where T : class
        {
            object instance;
            return instances.TryGetValue(id, out instance) ? instance as T : null;
        }
    }
}
