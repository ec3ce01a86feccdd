/*
 * Gives add-in code one static access point to the running ArcMap application and to objects
 * reached through it. Application resolves the host from the hooks registered with
 * AddInStartupObject, trying the ArcMap application hook first and then an editor hook's parent,
 * and caches the result. The other properties cast or query from that cached application on each
 * access.
 */
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using WeltaTo.ImageConnect.Internal;
using ESRI.ArcGIS.Editor;

namespace WeltaTo.ImageConnect
{
    /// <summary>
    /// Common properties and methods that ArcMap add-ins will often use
    /// </summary>
    static class ArcMap
    {
        private static IDocumentEvents_Event s_docEvent;
        private static IApplication s_app = null;

        /// <summary>  
        /// ArcMap application  
        /// </summary>  
        public static IApplication Application
        {
            get
            {
                if (s_app == null)
                {
                    // Stays null until a matching hook is registered, so an early access returns
                    // null and the lookup is retried on the next access.
                    s_app = AddInStartupObject.GetHook<IMxApplication>() as ESRI.ArcGIS.Framework.IApplication;

                    if (s_app == null)
                    {
                        // check and see if an editor is hooked, and get its parent
                        IEditor theEditor = AddInStartupObject.GetHook<IEditor>();
                        if (theEditor != null)
                            s_app = theEditor.Parent;
                    }
                }
                return s_app;
            }
        }

        /// <summary>  
        /// ArcMap Document  
        /// </summary>  
        public static IMxDocument Document
        {
            get
            {
                // Returns null instead of throwing when no application is available yet.
                return Application != null ? Application.Document as IMxDocument : null;
            }
        }

        public static IMxApplication ThisApplication
        {
            get
            {
                return Application as IMxApplication;
            }
        }

        public static IDockableWindowManager DockableWindowManager
        {
            get
            {
                return Application as IDockableWindowManager;
            }
        }

        public static IDocumentEvents_Event Events
        {
            get
            {
                // The cast result is stored in a static field as well as returned, so the event
                // source stays referenced after the caller is done with it.
                s_docEvent = Document as IDocumentEvents_Event;
                return s_docEvent;
            }
        }

        public static IEditor Editor
        {
            get
            {
                // The editor is found by its ProgID, and the result is null when no extension
                // matches or the match is not an IEditor.
                UID editorUID = new UIDClass() { Value = "esriEditor.Editor" };
                return Application.FindExtensionByCLSID(editorUID) as IEditor;
            }
        }

    }


}
