/*
 * Attaches four ArcMap document event handlers and later detaches them. oldDoc remembers the
 * document so that the detach goes through it.
 */
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Framework;

namespace WeltaTo.ImageConnect.ViewModel
{
    public partial class ConnectionSettingsViewModel
    {
        /// <summary>
        /// Follow the document's events while logged in; oldDoc keeps the document wired, to unwire that one.
        /// </summary>
        private void WireDocEvents()
        {
            // Unwiring first removes handlers left by an earlier call before the new ones are
            // added.
            UnWireDocEvents();

            oldDoc = ArcMap.Document as IDocument;
            var docEvents = ArcMap.Events;
            docEvents.CloseDocument += docEvents_CloseDocument;
            docEvents.OpenDocument += docEvents_OpenDocument;
            docEvents.NewDocument += docEvents_NewDocument;
            docEvents.MapsChanged += docEvents_MapsChanged;
        }

        private void UnWireDocEvents()
        {
            var docEvents = oldDoc as IDocumentEvents_Event;
            // Without a stored document there is nothing to detach, so the method returns early,
            // and a repeated call does nothing.
            if (docEvents == null)
                return;

            docEvents.CloseDocument -= docEvents_CloseDocument;
            docEvents.OpenDocument -= docEvents_OpenDocument;
            docEvents.NewDocument -= docEvents_NewDocument;
            docEvents.MapsChanged -= docEvents_MapsChanged;
            oldDoc = null;
        }
    }
}
