/*
 * Wraps both the display of the VISNAV layer and whether the VISNAV submenu appears in the
 * ImageConnect menu. DisplayVisnavLayer forwards the flag to the layer service and reports
 * failures in an exception dialog, while DisplayVisnavMenu edits the menu command bar directly.
 */
using System;
using System.Linq;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geometry;
using GalaSoft.MvvmLight.Ioc;
using WeltaTo.ImageConnect.Models;
using WeltaTo.ArcGisUtility;
using System.Reflection;
using WeltaTo.ImageConnect.View;
using ESRI.ArcGIS.SystemUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;

namespace WeltaTo.ImageConnect.Services
{
  class VisnavLayerService
  {
    private static readonly log4net.ILog logger = AddInLogging.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    public static void DisplayVisnavLayer(bool visible)
    {
      try
      {
        LayerApplicationService service = SimpleIoc.Default.GetInstance<LayerApplicationService>();
        service.DisplayVisnavLayer(visible);
      }
      catch (Exception ex)
      {
        ExceptionDialog.DisplayDialog("Exception displaying VISNAV layer", ex);
        return;
      }
    }

    // enable the display of the VISNAV submenu, if the main ImageConnect menu is visible
    public static void DisplayVisnavMenu(bool visible)
    {
      IDocument document = ArcMap.Document as IDocument;
      UID uid = new UIDClass();
      uid.Value = "ImageConnect_Menu";
      ICommandItem item = document.CommandBars.Find(uid, false, false);
      ICommandBar cmdBar = item as ICommandBar;
      if (cmdBar == null)
      {
        return;
      }
      UID visnavId = new UIDClass();
      visnavId.Value = "ImageConnect_Visnav_Menu";
      ICommandItem myItem = cmdBar.Find(visnavId, false);

      // Deletes only when present and adds only when absent, so repeating a call leaves the menu
      // unchanged.
      if (!visible && myItem != null)
      {
        myItem.Delete();
      }
      else if (visible && myItem == null)
      {
        // put the Visnav submenu at the position of the My Library submenu
        UID myLibraryId = new UIDClass();
        myLibraryId.Value = "ImageConnect_MyLibrary_Menu";
        // make sure it's there first
        ICommandItem myLibraryItem = cmdBar.Find(myLibraryId, false);
        if (myLibraryItem != null)
        {
          // Adding at My Library's index places the VISNAV submenu there, ahead of My Library.
          cmdBar.Add(visnavId, myLibraryItem.Index);
        }
        else
        {
          // Without My Library, the submenu is appended at the end of the bar.
          cmdBar.Add(visnavId);
        }
      }
    }
  }
}
