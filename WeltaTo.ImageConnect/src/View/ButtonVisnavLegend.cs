/*
 * Shows the VISNAV legend dockable window on click; OnUpdate is empty, so nothing here changes the
 * button's enabled state.
 */
using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.Framework;

namespace WeltaTo.ImageConnect.View
{
	public class ButtonVisnavLegend : ESRI.ArcGIS.Desktop.AddIns.Button
	{
		public ButtonVisnavLegend()
			: base()
		{
		}

		protected override void OnClick()
		{
			IDockableWindow dockableWindow = VisnavLegendWindow.GetDockableWindow();
			dockableWindow.Show(true);
		}

		protected override void OnUpdate()
		{
		}
	}
}
