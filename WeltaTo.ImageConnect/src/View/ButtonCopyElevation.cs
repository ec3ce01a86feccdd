/*
 * Copies the last identified longitude, latitude and elevation in feet to the clipboard while the
 * DEM layer toggle is on.
 */
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Desktop.AddIns;
using WeltaTo.ImageConnect.Services;
using System.Windows;

namespace WeltaTo.ImageConnect.View
{
  /// <summary>
  /// Button to copy last identified feature elevation to clipboard
  /// </summary>
  public class ButtonCopyElevation : ESRI.ArcGIS.Desktop.AddIns.Button
  {
    public ButtonCopyElevation()
    {
    }

    protected override void OnClick()
    {
      // All three values must be present; otherwise the click does nothing.
      if (DemLayerService.LastLongitude.HasValue &&
        DemLayerService.LastLatitude.HasValue &&
        DemLayerService.LastElevationFeet.HasValue)
      {
        // The values are tab-separated, with six decimals for the coordinates and none for the
        // elevation; for example, -104.1234567, 39.5 and 5280.4 give -104.123457, 39.500000 and
        // 5280.
        string str = string.Format("{0:F6}\t{1:F6}\t{2:F0}", DemLayerService.LastLongitude, DemLayerService.LastLatitude, DemLayerService.LastElevationFeet);
        Clipboard.SetText(str);        
      }
    }

    protected override void OnUpdate()
    {
      // Enabled only while the DEM layer button is toggled on.
      Enabled = ButtonDemLayer.ToggleState;
    }
  }
}
