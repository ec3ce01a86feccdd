/*
 * Defines the ArcMap add-in toolbar buttons that open the add-in's windows and start its imagery
 * commands. Each button does its work in OnClick and sets Enabled in OnUpdate, which ArcMap calls
 * repeatedly to refresh the button's state. Buttons derived from ImageConnectButtonBase check its
 * LogInChecked flag when enabling and again when clicked, and most also require ArcMap to report
 * itself initialized. The two add-to-library-by-area buttons do not open the window themselves.
 * They send an MVVM Light message carrying a callback, and the window opens only if a recipient
 * invokes that callback. Exceptions from commands are caught and shown in a dialog so they do not
 * escape into the host application.
 */
using System;
using System.Linq;
using ESRI.ArcGIS.Desktop.AddIns;
using log4net;
using System.Reflection;
using WeltaTo.ImageConnect.Services;
using System.Windows;
using System.Windows.Interop;
using GalaSoft.MvvmLight.Messaging;
using CommonServiceLocator;
using ESRI.ArcGIS.Framework;
using System.Windows.Forms;
using ESRI.ArcGIS.ArcMapUI;
using GalaSoft.MvvmLight.Ioc;
using ESRI.ArcGIS.GISClient;
using WeltaTo.ArcGisUtility;
using WeltaTo.ImageConnect.Layers;
using WeltaTo.ImageConnect.ViewModel;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.esriSystem;

namespace WeltaTo.ImageConnect.View
{
    /// <summary>
    /// Builds a new About window and view model on every click, so repeated clicks can leave
    /// several About windows open at once.
    /// </summary>
    public class ButtonAbout : ESRI.ArcGIS.Desktop.AddIns.Button
    {
        protected override void OnClick()
        {
            AboutView window = new AboutView();
            window.DataContext = new AboutViewModel();
            // Setting the WPF window's owner to ArcMap's main window handle keeps the window above
            // ArcMap and ties its minimizing and closing to the main window.
            WindowInteropHelper wih = new WindowInteropHelper(window);
            wih.Owner = new System.IntPtr(ArcMap.Application.hWnd);

            // Show is modeless, so ArcMap stays usable while the About window is open.
            window.Show();
        }

        protected override void OnUpdate()
        {
            Enabled = true;
        }
    }

    /// <summary>
    /// Opens the add-to-library window for the layer currently selected in the table of contents.
    /// This happens only when that layer carries a DGWMTSLayerExtension with a catalog feature.
    /// </summary>
    public class ButtonAddToLibrary : ESRI.ArcGIS.Desktop.AddIns.Button
    {
        public ButtonAddToLibrary()
        {
        }

        protected override void OnClick()
        {
            try
            {
                var mapDoc = ArcMap.Application.Document as IMxDocument;
                var selectedLayer = mapDoc.SelectedLayer;

                // The checks below run in order, so a layer with a catalog feature is accepted
                // even if it is also flagged as VISNAV or as the base layer.
                var layerExtension = selectedLayer.GetLayerExtension<DGWMTSLayerExtension>();
                if (layerExtension != null && layerExtension.CatalogFeature != null)
                {
                    // The shared view model is filled from the catalog item before the window
                    // opens, so the window shows that item's request when it appears.
                    var addLibraryVm = ServiceLocator.Current.GetInstance<AddtoLibraryViewModel>();
                    addLibraryVm.SetLibraryRequestByCatalogItem(layerExtension.CatalogFeature);
                    AddInEnvironment.OpenAddToLibraryWindow();
                }
                else if (layerExtension != null && layerExtension.VisnavLayer)
                {
                    System.Windows.Forms.MessageBox.Show(
                        "The VISNAV WMTS layer cannot be added to the library.");
                    return;
                }
                else if (layerExtension != null && layerExtension.BaseLayer)
                {
                    System.Windows.Forms.MessageBox.Show(
                        "The WeltaTo Default Tiled Imagery layer cannot be added to the library.");
                    return;
                }
                else
                {
                    // Reached both for layers without the extension and for extension layers that
                    // have no catalog feature and are neither VISNAV nor base layers.
                    System.Windows.Forms.MessageBox.Show("Selected layer is not a WeltaTo WMTS layer",
                                                         "Error");
                    return;
                }
            }
            catch (Exception ex)
            {
                // Any exception while reading the selection or preparing the window is reported
                // here instead of propagating into ArcMap.
                ExceptionDialog.DisplayDialog("Exception while running command", ex);
            }
        }

        protected override void OnUpdate()
        {
        }
    }

    /// <summary>
    /// Requests adding imagery within an area to the library. The button is enabled only after
    /// login and once ArcMap has finished initializing.
    /// </summary>
    public class ButtonAddToLibraryByExtent : ImageConnectButtonBase
    {
        /// <summary>
        /// Built once in the constructor, so every message this button sends carries the same
        /// Action instance.
        /// </summary>
        Action onTryAddToLibrarySucceeds;

        public ButtonAddToLibraryByExtent()
        {
            var addLibraryVm = ServiceLocator.Current.GetInstance<AddtoLibraryViewModel>();

            onTryAddToLibrarySucceeds = new Action(OnTryAddToLibrarySucceeds);
        }

        protected override void OnClick()
        {
            try
            {
                // Message and callback is used instead of invoking AddtoLibraryExtentCommand directly because showing of the window is done on interface
                // Because 2 commands use the same window, I don't want the user to slam the buttons to show the window a half second too soon.
                var message = new NotificationMessageWithCallback(NotificationTokens.ADD_TO_LIBRARY_EXTENT, onTryAddToLibrarySucceeds);
                // The token limits delivery to recipients registered for ADD_TO_LIBRARY_EXTENT. If
                // none is registered, nothing happens and the window stays closed.
                Messenger.Default.Send<NotificationMessageWithCallback>(message, NotificationTokens.ADD_TO_LIBRARY_EXTENT);
            }
            catch (Exception ex)
            {
                ExceptionDialog.DisplayDialog("Exception while running command", ex);
            }
        }

        protected override void OnUpdate()
        {
           
           // When ArcMap.Application is null, Enabled keeps whatever value it was last given.
           if (ArcMap.Application != null)
            {
                var status = ArcMap.Application as IApplicationStatus;
                Enabled = status.Initialized && LogInChecked;
            }
        }

        /// <summary>
        /// Runs only when the message recipient invokes the callback, so the recipient controls
        /// whether and when the window opens.
        /// </summary>
        private void OnTryAddToLibrarySucceeds()
        {
            AddInEnvironment.OpenAddToLibraryWindow();
        }
    }

    /// <summary>
    /// Same flow as ButtonAddToLibraryByExtent, except that it sends the ADD_TO_LIBRARY_SELECTED
    /// token, so the message reaches recipients registered for that token instead.
    /// </summary>
    public class ButtonAddToLibraryBySelection : ImageConnectButtonBase
    {
        Action onTryAddToLibrarySucceeds;

        public ButtonAddToLibraryBySelection()
        {
            var addLibraryVm = ServiceLocator.Current.GetInstance<AddtoLibraryViewModel>();

            onTryAddToLibrarySucceeds = new Action(OnTryAddToLibrarySucceeds);
        }

        protected override void OnClick()
        {
            try
            {
                // Message and callback is used instead of invoking AddtoLibrarySelectedCommand directly because showing of the window is done on interface
                // Because 2 commands use the same window, I don't want the user to slam the buttons to show the window a half second too soon.
                var message = new NotificationMessageWithCallback(NotificationTokens.ADD_TO_LIBRARY_SELECTED, onTryAddToLibrarySucceeds);
                Messenger.Default.Send<NotificationMessageWithCallback>(message, NotificationTokens.ADD_TO_LIBRARY_SELECTED);
            }
            catch (Exception ex)
            {
                ExceptionDialog.DisplayDialog("Exception while running command", ex);
            }
        }

        protected override void OnUpdate()
        {
            if (ArcMap.Application != null)
            {
                var status = ArcMap.Application as IApplicationStatus;
                Enabled = status.Initialized && LogInChecked;
            }          
        }

        private void OnTryAddToLibrarySucceeds()
        {
            AddInEnvironment.OpenAddToLibraryWindow();
        }
    }

    /// <summary>
    /// Starts the inclusion-area download. The button can be enabled only while the connection
    /// settings report that inclusion areas are available.
    /// </summary>
    public class ButtonDownloadInclusionArea : ImageConnectButtonBase
    {
        public ButtonDownloadInclusionArea()
        {
        }

        /// <summary>
        /// async void matches the void override signature. Because the await sits inside the try,
        /// exceptions thrown by the download after it resumes are still caught and shown.
        /// </summary>
        protected override async void OnClick()
        {
            try
            {
                // LogInChecked is tested again at click time because Enabled only reflects the
                // state at the last OnUpdate.
                if (LogInChecked)
                {
                    await DownloadInclusionAreas.Download();
                }
            }
            catch (Exception ex)
            {
                ExceptionDialog.DisplayDialog("Exception while running command", ex);
            }
        }

        protected override void OnUpdate()
        {
            // The settings view model is looked up on every update. A null instance or unavailable
            // inclusion areas disable the button before the ArcMap status is checked.
            var connectionSettingsVm = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<ConnectionSettingsViewModel>();
            if (connectionSettingsVm == null || !connectionSettingsVm.InclusionAreasAvailable)
            {
                this.Enabled = false;
            }
            else
            {
                if (ArcMap.Application != null)
                {
                    var status = ArcMap.Application as IApplicationStatus;
                    this.Enabled = status.Initialized && LogInChecked;
                }
            }
        }    
    }

    /// <summary>
    /// Downloads RPM imagery, and is enabled only while the RPM layer is visible, login is checked
    /// and ArcMap is initialized.
    /// </summary>
    public class ButtonDownloadRpm : ImageConnectButtonBase
    {
        public ButtonDownloadRpm()
        {
        }

        protected override void OnClick()
        {
            try
            {
                if (LogInChecked)
                {
                    DownloadRpmImagery.Download();
                }
            }
            catch (Exception ex)
            {
                ExceptionDialog.DisplayDialog("Exception while running command", ex);
            }
        }

        protected override void OnUpdate()
        {
            try
            {
                if (ArcMap.Application != null)
                {
                    var status = ArcMap.Application as IApplicationStatus;
                    var layerAppService = SimpleIoc.Default.GetInstance<LayerApplicationService>();

                    // The service null check comes before RpmLayerVisible, so a missing service
                    // disables the button instead of throwing.
                    Enabled = status.Initialized && LogInChecked && 
                                layerAppService != null && layerAppService.RpmLayerVisible();
                }
            }
            catch(Exception)
            {
                // Any failure while evaluating the state disables the button rather than leaving
                // it enabled.
                Enabled = false;
            }
        }
    }

    public class ButtonFilterImagery : ESRI.ArcGIS.Desktop.AddIns.Button
    {
        public ButtonFilterImagery()
        {
        }

        protected override void OnClick()
        {
            ESRI.ArcGIS.Framework.IDockableWindow pDockableWindow = ImageFilterWindow.GetDockableWindow();
            // Show(true) makes the dockable window visible, and clicking again while it is shown
            // keeps it visible.
            pDockableWindow.Show(true);
        }

        protected override void OnUpdate()
        {
        }
    }

    public class ButtonGettingStarted : ESRI.ArcGIS.Desktop.AddIns.Button
    {
        /// <summary>
        /// Kept between clicks so a window that is still open is shown again instead of a second
        /// copy being created.
        /// </summary>
        private GettingStartedView view;
        
        public ButtonGettingStarted()
        {
        }

        protected override void OnClick()
        {
            try
            {
                // A WPF window cannot be shown again after it has been closed, so a new view is
                // built once the existing one reports UserClosed.
                if (view == null || view.UserClosed)
                {
                    view = new GettingStartedView();
                    // NavigateToString renders the HTML string held in the resource, so the page
                    // is loaded from the add-in itself rather than from a URL.
                    view.wbGettingStarted.NavigateToString(Resource.GettingStarted);
                    WindowInteropHelper wih = new WindowInteropHelper(view);
                    wih.Owner = new System.IntPtr(ArcMap.Application.hWnd);
                }

                view.Show();
            }
            catch (Exception ex)
            {
                ExceptionDialog.DisplayDialog("Exception while running command", ex);
            }
        }

        protected override void OnUpdate()
        {
            Enabled = true;
        }
    }

    public class ButtonShowConnectionSettings : ESRI.ArcGIS.Desktop.AddIns.Button
    {
        private static readonly ILog logger = AddInLogging.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public ButtonShowConnectionSettings()
        {
        }

        protected override void OnClick()
        {
            // Get addin started (project browser)
            // Must be here.  Call fails when in constructor of Connection window
            AddInEnvironment.OneTimeStartup();

            try
            {
                ConnectionSettingsView connectSettingsView = new ConnectionSettingsView();

                WindowInteropHelper wih = new WindowInteropHelper(connectSettingsView);
                // The owner is set before ShowDialog so the modal dialog stays above the ArcMap
                // window.
                wih.Owner = new System.IntPtr(AddInEnvironment.Application.hWnd);


                string password = string.Empty;
                // The saved password reaches the view only in encrypted form through a hidden
                // field. It is decrypted here and assigned directly because PasswordBox.Password
                // cannot be data-bound. An empty hidden field leaves the password blank.
                string encryptedPassword = connectSettingsView.hiddenEncrypted.Text;
                if (!String.IsNullOrEmpty(encryptedPassword))
                {
                    password = Encryption.Decrypt(encryptedPassword, Encryption.secretPhrase);
                }
                // put in password control
                connectSettingsView.passwordBox.Password = password;

                // Init which URL is checked
                WeltaTo.ImageConnect.Properties.Settings wmtsSettings = WeltaTo.ImageConnect.Properties.Settings.Default;

                var serviceEP = connectSettingsView.tbSourceEndPoint.Text;

                // The endpoint text is matched exactly against the two configured base endpoints
                // to pick a radio button. Any other value selects the custom option.
                if (serviceEP == wmtsSettings.ServiceEndpointBaseGov)
                {
                    connectSettingsView.urlEvwhs.IsChecked = true;
                }
                else if (serviceEP == wmtsSettings.ServiceEndpointBaseCommercial)
                {
                    connectSettingsView.urlCommercial.IsChecked = true;
                }
                else
                {
                    // Override from user settings
                    connectSettingsView.urlOther.IsChecked = true;
                    connectSettingsView.tbSourceEndPoint.Text = serviceEP;
                }

                if (!connectSettingsView.IsVisible)
                {
                    // ShowDialog blocks until the dialog closes.
                    connectSettingsView.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                // The error is logged with the exception and then passed as message text to the
                // add-in's error handler, not to ExceptionDialog as in the other buttons.
                logger.Error("Error opening connection settings window.", ex);
                AddInEnvironment.HandleICError(ex.Message);
            }
        }

        protected override void OnUpdate()
        {
            // Enabled as soon as ArcMap exists, without depending on login or on ArcMap having
            // finished initializing.
            Enabled = (ArcMap.Application != null);
        }
    }

    /// <summary>
    /// Displays the inclusion areas. It uses the same gating as the download button, and is
    /// additionally disabled during an edit session.
    /// </summary>
    public class ButtonShowInclusionArea : ImageConnectButtonBase
    {
        public ButtonShowInclusionArea()
        {
        }

        protected override async void OnClick()
        {
            try
            {
                if (LogInChecked)
                {
                    await ShowInclusionAreas.Show();
                }
            }
            catch (Exception ex)
            {
                ExceptionDialog.DisplayDialog("Exception while running command", ex);
            }
        }

        protected override void OnUpdate()
        {
            var connectionSettingsVm = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<ConnectionSettingsViewModel>();
            if (connectionSettingsVm == null || !connectionSettingsVm.InclusionAreasAvailable)
            {
                this.Enabled = false;
            }
            else
            {
                if (ArcMap.Application != null)
                {
                    var status = ArcMap.Application as IApplicationStatus;
                    // EditWorkspace is null when no edit session is running, so the button is
                    // disabled while the user is editing.
                    this.Enabled = status.Initialized && LogInChecked && ArcMap.Editor.EditWorkspace == null;
                }
            }
        }
    }
}
