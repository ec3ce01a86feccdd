using System;
using System.Runtime.InteropServices;
using System.Reflection;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using log4net;

namespace WeltaTo.ImageConnect
{
	/// <summary>
	/// The TreeViewListen class listens for new, open and close document events in ArcMap.
	/// Windows are subclassed in the ArcMap application space, we then gather messages sent to 
	/// the windows looking for select layer messages.
	/// </summary>
	public class TreeViewListen
	{
		// const used by user32
		private const int GWL_WNDPROC = -4;

		// Raised when the layer selected in the table of contents changes.
		public event EventHandler<TreeViewListenEventArgs> TocSelectionChanged;

		// Notification message from user32 for window listening.
		internal const int WM_NOTIFY = 0x004e;

		private static readonly ILog logger = AddInLogging.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private struct NMHDR
		{
			public IntPtr hwndFrom;
			public int idFrom;
			public int code;
		}

		public enum TreeViewNotification
		{
			// First notification value
			TVN_FIRST = -400,
			// the selection was changed - ASCII
			TVN_SELCHANGEDA = -402,
			// the selection was changed - Unicode
			TVN_SELCHANGEDW = -451,
		}

		// Handle for the CallWindowProc function.
		IntPtr lpOldDisplayWndProc = IntPtr.Zero;
		IntPtr hDispParent;
		IntPtr hDisplayHwnd;

		ILayer lastLayerSelected;

		private NativeMethods.WinProc newDisplayWndProc = null;

		public TreeViewListen()
		{
			ArcMap.Events.NewDocument += TreeViewListenOnNewDocument;
			ArcMap.Events.OpenDocument += TreeViewListenOnOpenDocument;
			ArcMap.Events.CloseDocument += TreeViewListenOnCloseDocument;
		}

		/// <summary>
		/// Events that will listen to ArcMap's IApplication events.
		/// </summary>
		private void TreeViewListenOnNewDocument()
		{
			// Subclass the TOC to listen there.
			SubclassTOC();
		}

		private void TreeViewListenOnOpenDocument()
		{
			// Subclass the TOC to listen there.
			SubclassTOC();
		}

		private void TreeViewListenOnCloseDocument()
		{
			logger.Info("Unregistering tree listener");

			// Undo the subclassed windows.
			UnSubclassTOC();
		}

		public void SubclassTOC()
		{
			// Find the parent and display handles for the table of contents.
			FindTreeViewHwnds();

			// If we found the display handle then subclass the display.
			if (hDisplayHwnd != IntPtr.Zero)
			{
				newDisplayWndProc = new NativeMethods.WinProc(DisplayWndProc);

				lpOldDisplayWndProc = new IntPtr(
					NativeMethods.SetWindowLong(
						hDispParent,
						GWL_WNDPROC,
						newDisplayWndProc));
			}
		}

		private void UnSubclassTOC()
		{
			// Unsubclass the window if required.
			if (lpOldDisplayWndProc != IntPtr.Zero)
			{
				// Try to restore the old windows proc.
				NativeMethods.SetWindowLong(hDispParent, GWL_WNDPROC, lpOldDisplayWndProc.ToInt32());
			}
		}

		private void FindTreeViewHwnds()
		{
			// Get the map document.
			IMxDocument doc = ArcMap.Document;

			// Enumerate the content views.
			for (int views = 0; views < doc.ContentsViewCount; views++)
			{
				if (doc.get_ContentsView(views).Name.Equals("Display"))
				{
					// Determine the parent handle for the display.
					hDispParent = new IntPtr(doc.get_ContentsView(views).hWnd);

					// Find the handle for the window/control.
					hDisplayHwnd = NativeMethods.FindWindowEx(hDispParent, IntPtr.Zero, null, "Tree1");
				}
			}
		}

		private IntPtr DisplayWndProc(IntPtr hWnd, Int32 Msg, IntPtr wParam, IntPtr lParam)
		{
			// We are watching for select events.
			if (Msg == WM_NOTIFY)
			{
				// Cast the void pointer passed to this method back to the struct.
				NMHDR nmhdr = (NMHDR)Marshal.PtrToStructure(lParam, typeof(NMHDR));

				// Determine if the code is the select message - Unicode or ASCII flavors.
				if ((nmhdr.code == (int)TreeViewNotification.TVN_SELCHANGEDA) ||
						(nmhdr.code == (int)TreeViewNotification.TVN_SELCHANGEDW))
				{
					// Handle the select event, which returns the selected item.
					Object item = ArcMap.Document.SelectedItem;
					var layer = item as ILayer;

					// Compare the current selected layer with the last layer selected.
					if (!ReferenceEquals(layer, lastLayerSelected))
					{
						logger.Info("Selected layer " + (layer != null ? layer.Name : "null"));

						// Update the last layer selected, regardless of it being valid or not.
						lastLayerSelected = layer;

						if (TocSelectionChanged != null)
						{
							// Raise the event with the newly selected layer.
							var args = new TreeViewListenEventArgs();
							args.Layer = layer;
							TocSelectionChanged(this, args);
						}
					}
				}

				return NativeMethods.CallWindowProc(lpOldDisplayWndProc, hWnd, Msg, wParam, lParam);
			}

			return NativeMethods.CallWindowProc(lpOldDisplayWndProc, hWnd, Msg, wParam, lParam);
		}
	}
}
