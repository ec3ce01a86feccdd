/*
 * Attaches handlers to the focus map's display-transform and active-view events when a logged-in
 * message arrives, and detaches them when a logged-out message arrives. The two event fields are
 * shared between the handlers, so logout detaches the same objects that login attached.
 */
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Display;
using GalaSoft.MvvmLight.Messaging;
using System.Windows.Threading;

namespace WeltaTo.ImageConnect.ViewModel
{
    public partial class CatalogItemsViewModel
    {
        /// <summary>
        /// After log in: keep the UI thread's dispatcher and follow the focus map (extent changes, layers removed or added).
        /// </summary>
        private void OnLoggedInReceived(NotificationMessage<Dispatcher> msg)
        {
            mainThread = msg.Content;

            IMap map = ArcMap.Document.FocusMap;
            transformEvents = ((IActiveView)map).ScreenDisplay.DisplayTransformation as ITransformEvents_Event;
            // Login binds to whichever map is the focus map at that moment, and these handlers
            // stay on that map.
            transformEvents.VisibleBoundsUpdated += OnVisibleBoundsUpdated;

            activeViewEvents = map as IActiveViewEvents_Event;
            activeViewEvents.ItemDeleted += OnActiveViewEventsItemDeleted;
            activeViewEvents.ContentsChanged += OnActiveViewEventsContentsChanged;
        }

        private void OnLoggedOutReceived(string msg)
        {
            // The null checks make logout do nothing when no login wired events. Clearing each
            // field also makes a second logout do nothing.
            if (transformEvents != null)
            {
                transformEvents.VisibleBoundsUpdated -= OnVisibleBoundsUpdated;
                transformEvents = null;
            }
            if (activeViewEvents != null)
            {
                activeViewEvents.ItemDeleted -= OnActiveViewEventsItemDeleted;
                activeViewEvents.ContentsChanged -= OnActiveViewEventsContentsChanged;
                activeViewEvents = null;
            }
        }
    }
}
