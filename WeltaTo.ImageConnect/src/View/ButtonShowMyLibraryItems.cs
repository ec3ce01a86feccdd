/*
 * Adds an ArcMap button that opens the My Library items window as a modal dialog. On click it gets
 * the shared ShowMyLibraryItemsViewModel from the SimpleIoc container, stops unless that model
 * reports a login, refreshes the library response and then shows the window. OnUpdate enables the
 * button only once ArcMap is initialized and the login flag is set, and on each update it asks the
 * main dockable window's My Library panel to refresh its table-of-contents items.
 */
using System;
using System.Reflection;
using System.Windows;
using WeltaTo.ImageConnect.ViewModel;
using log4net;
using GalaSoft.MvvmLight.Ioc;
using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.Framework;

namespace WeltaTo.ImageConnect.View
{
    public class ButtonShowMyLibraryItems : ImageConnectButtonBase
    {
        #region Constants

        private static readonly ILog logger = AddInLogging.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion Constants

        public ButtonShowMyLibraryItems()
            : base()
        {
        }

        protected override void OnClick()
        {
            // Ensure that the view model locator has been invoked so we can get an instance of the view model
            var vmLocator = new ViewModelLocator();
            var vm = SimpleIoc.Default.GetInstance<ShowMyLibraryItemsViewModel>();

            try
            {
                // When logged out, the click ends with an error message and no window is created.
                if (vm.LoggedIn == false)
                {
                    AddInEnvironment.HandleICError("Please login to the services first.");
                    return;
                }

                var showWindow = new ShowMyLibraryItemsView();

                // Only allow one instance of window to be open at a time
                if (showWindow.IsVisible == false)
                {
                    // The response is refreshed before ShowDialog, which blocks until the window
                    // is closed.
                    vm.UpdateAllLibraryResponse();
                    showWindow.ShowDialog();
                }
            }
            catch (Exception exc)
            {
                logger.Error("Error opening My Library items window.", exc);
                AddInEnvironment.HandleICError(exc.Message);
            }
        }

        protected override void OnUpdate()
        {
            // Wait for ArcMap initialization
            if (ArcMap.Application != null)
            {
                Enabled = ((IApplicationStatus)ArcMap.Application).Initialized && LogInChecked;

				var mainWindow = MainWindow.GetDockableWindow();
				if (mainWindow != null)
				{
					var addin = AddIn.FromID<MainWindow.AddinImpl>(ThisAddIn.IDs.WeltaTo_ImageConnect_View_MainWindow);
					if (addin != null)
					{
						var mainWindowInstance = addin.MainWindow;

						mainWindowInstance.MyLibrary.UpdateMyLibraryItemsTocIfZoomedIn();
					}
				}
			}
        }
    }
}
