using System;
using System.Collections.Generic;
using ESRI.ArcGIS.Desktop.AddIns;
using System.ComponentModel;
using System.Diagnostics;

namespace WeltaTo.ImageConnect.Internal
{
    /// <summary>
    /// Defines the entry point for loading your Add-in into ArcMap.
    /// </summary>
    [DebuggerNonUserCode]
    [StartupObject]
    public sealed class AddInStartupObject : AddInEntryPoint
    {
        /// <summary>
        /// An instance of a singleton object that represents your Add-in. 
        /// </summary>
        /// <remarks>
        /// Use the singleton idiom shown in this sample to ensure that only one instance of your Add-in class
        /// is instantiated for Add-ins which are loaded into multiple hosts.
        /// </remarks>
        private static AddInStartupObject _sAddInHostManager;
        private List<object> m_addinHooks;

        [EditorBrowsable(EditorBrowsableState.Never)]
        public AddInStartupObject()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode]
        protected override bool Initialize(object hook)
        {
            bool created = _sAddInHostManager == null;
            if (created)
            {
                _sAddInHostManager = this;
                m_addinHooks = new List<object>();
                m_addinHooks.Add(hook);
            }
            else if (!_sAddInHostManager.m_addinHooks.Contains(hook))
            {
                _sAddInHostManager.m_addinHooks.Add(hook);
            }

            return created;
        }

        // do as little as possible in this function; the handling of this
        // function in ArcGIS Desktop does not wait for this function 
        // to return before removing the Add-In object.
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode]
        protected override void Shutdown()
        {
            _sAddInHostManager = null;
            m_addinHooks = null;
        }

        /// <summary>
        /// Access the hook object passed into this Add-in's constructor
        /// </summary>
        /// <typeparam name="T">The desired host-type of the hook object.</typeparam>
        /// <returns>The hook object instance of type T or null</returns>
        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal static T GetHook<T>() where T : class
        {
            if (_sAddInHostManager != null)
            {
                foreach (object hook in _sAddInHostManager.m_addinHooks)
                {
                    if (hook is T)
                    {
                        return hook as T;
                    }
                }
            }
            return null;
        }

        public static AddInStartupObject GetThis()
        {
            return _sAddInHostManager;
        }
    }

}
