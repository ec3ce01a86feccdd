/*
 * Hosts a WPF user control inside an ArcMap dockable window. The nested add-in class wraps a new
 * control in an ElementHost and hands ArcMap the host's window handle. GetDockableWindow finds
 * that window again through its add-in id.
 */
using System;
using System.Windows.Controls;
using ESRI.ArcGIS.Framework;

namespace WeltaTo.ImageConnect.View
{
	/// <summary>
	/// Interaction logic for VisnavLegendWindow.xaml: the legend of the VISNAV layer, in a dockable window.
	/// </summary>
	public partial class VisnavLegendWindow : UserControl
	{
		public VisnavLegendWindow()
		{
			InitializeComponent();
		}

		public static IDockableWindow GetDockableWindow()
		{
			var dwm = ArcMap.DockableWindowManager;
			var uid = new ESRI.ArcGIS.esriSystem.UIDClass();
			// The lookup matches on this UID value, so it has to be the id under which the add-in
			// declares this window.
			uid.Value = ThisAddIn.IDs.WeltaTo_ImageConnect_View_VisnavLegendWindow;
			return dwm.GetDockableWindow(uid);
		}

		#region Nested type: AddinImpl

		public class AddinImpl : ESRI.ArcGIS.Desktop.AddIns.DockableWindow
		{
			System.Windows.Forms.Integration.ElementHost m_windowUI;

			public AddinImpl()
			{
			}
			protected override IntPtr OnCreateChild()
			{
				m_windowUI = new System.Windows.Forms.Integration.ElementHost();
				m_windowUI.Child = new VisnavLegendWindow();
				// ArcMap embeds the child through this handle, and m_windowUI keeps the host until
				// Dispose releases it.
				return m_windowUI.Handle;
			}
			protected override void Dispose(bool disposing)
			{
				if (m_windowUI != null)
					m_windowUI.Dispose();

				base.Dispose(disposing);
			}
		}

		#endregion
	}
}
