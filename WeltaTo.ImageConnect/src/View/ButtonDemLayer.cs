using System;
using ESRI.ArcGIS.Framework;
using System.Linq.Expressions;
using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.Geodatabase;
using WeltaTo.ImageConnect.Services;
using GalaSoft.MvvmLight.Ioc;
using WeltaTo.ImageConnect.ViewModel;

namespace WeltaTo.ImageConnect.View
{
  public class ImageConnectButtonBase : ESRI.ArcGIS.Desktop.AddIns.Button
  {
    private static ViewModelLocator viewModelLocator;

    static ConnectionSettingsViewModel csvm;

    protected bool LogInChecked
    {
      get
      {
        return csvm != null && csvm.LogInChecked;
      }
    }

    public ImageConnectButtonBase()
    {
      if (viewModelLocator == null)
      {
        viewModelLocator = new ViewModelLocator();
        csvm = SimpleIoc.Default.GetInstance<ConnectionSettingsViewModel>();
      }
    }
  }

  public class ButtonDemLayer : ImageConnectButtonBase
  {
    // Track the 'clicked' state of the button--
    // there is no other accessor for the checked state property
    // these need to be static so they are not reset by the OnUpdate() event
    public static bool ToggleState { get; set; }
        
    public ButtonDemLayer()
    {      
    }

    protected override void OnClick()
    {
      // Toggle the checked state of the button
      Checked = !Checked;     
      // Save the new state
      ToggleState = Checked;
      // When the button is clicked, add the image service to the ArcMap display
      if (Checked)
      {
        DemLayerService.UpdateDemLayer();
      }
      DemLayerService.EnableElevationDisplay(Checked);
    }

    /// <summary>
    /// Occurs when this button is updated, this allows determining if you are logged into server
    /// </summary>
    protected override void OnUpdate()
    {
      try
      {
        if (AddInEnvironment.Application != null)
        {
          var status = (AddInEnvironment.Application as ESRI.ArcGIS.Framework.IApplicationStatus);
          Enabled = status.Initialized && LogInChecked;
        }
        else
        {
          Enabled = false;
        }
      }
      catch (Exception )
      {
        Enabled = false;
      }
    }

  }
}
