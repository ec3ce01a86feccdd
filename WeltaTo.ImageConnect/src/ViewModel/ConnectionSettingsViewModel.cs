/*
 * Drives the add-in's log-in and log-out from a settings dialog. Most connection settings are
 * static wrappers over the persisted Settings object, and each service URL is built from one base
 * plus a per-service suffix. Setting LogInChecked validates the dialog and then calls LogIn or
 * LogOut. LogIn starts the WFS, WMTS and inclusion-area loads together and races them against a
 * timeout, then runs OnLoginSuccess or OnLoginError. MVVM Light messages link it to other view
 * models: it listens for source-package-fetched and error tokens, and sends logged-in, logged-out
 * and close-dialog tokens. ArcMap document events force a log-out when the document changes.
 */
using WeltaTo.ArcGisUtility;
using WeltaTo.ImageConnect.Services;
using WeltaTo.ImageConnect.View;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geometry;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using log4net;
using CommonServiceLocator;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace WeltaTo.ImageConnect.ViewModel
{
    public partial class ConnectionSettingsViewModel : ViewModelBase
	{
        /// <summary>
        /// Static, so every instance and every static property shares Settings.Default. Changes are
        /// written to disk only by settings.Save(), which OnLoginSuccess calls.
        /// </summary>
        private static Properties.Settings settings = Properties.Settings.Default;

        /// <summary>
        /// LogOut replaces these three services with fresh container instances, so the next LogIn
        /// never reuses a connection from an earlier session.
        /// </summary>
        private IOGCWFSService ogcWfsService;
        private IOGCWMTSService ogcWmtsService;
        private IGeoServerService gsService;
        private IDocument oldDoc;
        /// <summary>
        /// Captured in LogIn from the calling thread and used by CloseConnectionSettings and the
        /// LOGGED_IN message. It stays null until the first LogIn.
        /// </summary>
        private Dispatcher dispatcher;
        private bool isBusy;
        private string busyMessage;
        private bool logInChecked = false;
        private IEnumerable serviceEndpoints;

        /// <summary>
        /// Static backing field, so the account flag is shared by all instances and read when the
        /// download menu is shown after login.
        /// </summary>
        static bool isGovernmentAccount = false;

        // Timeout when waiting for WFS and WMTS to open.
        public TimeSpan LoginTimeout = new TimeSpan(0, 0, 30);

        private static readonly ILog logger = AddInLogging.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Stores the injected services, then registers for two messenger tokens. The handler
        /// delegates are kept in fields so they stay reachable for as long as the view model lives.
        /// </summary>
        public ConnectionSettingsViewModel(IOGCWFSService ogcWfsService, IOGCWMTSService ogcWmtsService, IGeoServerService gsService)
        {
            this.ogcWfsService = ogcWfsService;
            this.ogcWmtsService = ogcWmtsService;
            this.gsService = gsService;

            onSourcePackageFetched = new Action<string>(OnSourcePackageFetched);
            MessengerInstance.Register<string>(this, NotificationTokens.SOURCE_PACKAGE_FETCHED, onSourcePackageFetched);
            onErrorOccurred = new Action<Exception>(OnErrorOccurred);
            MessengerInstance.Register<Exception>(this, NotificationTokens.ERROR_OCCURRED, onErrorOccurred);
        }

        /// <summary>
        /// The setter trims the value, so assigning null throws a NullReferenceException instead of
        /// storing null.
        /// </summary>
        public static string ConnectId
        {
            get { return settings.ConnectId; }
            set { settings.ConnectId = value.Trim(); }
        }
        public static string Username
        {
            get { return settings.Username; }
            set { settings.Username = value.Trim(); }
        }

        // the password is not part of the Settings object because we want it encrypted
        public static string Password { get; set; }

        /// <summary>
        /// Set in LogIn from Username and Password when credentials are enabled, and set to null
        /// otherwise. Every service connect call uses this value.
        /// </summary>
        public static NetworkCredential Credential { get; set; }
        public static string ServiceEndpointBase
        {
            get { return settings.ServiceEndpointBase; }
            set { settings.ServiceEndpointBase = value; }
        }

        public static string ServiceSuffixWFS
        {
            get { return settings.ServiceSuffixWFS; }
        }

        /// <summary>
        /// The base and the suffix are joined with one slash, so base B and suffix S give "B/S". A
        /// base that already ends in a slash gives a double slash.
        /// </summary>
        public static string ServiceEndpointWFS
        {
            get { return string.Format("{0}/{1}", ServiceEndpointBase, settings.ServiceSuffixWFS); }
        }

        public static string WfsFeatureTypeNamespace
        {
            get { return settings.WfsFeatureTypeNamespace; }
        }

        public static string ServiceEndpointWMTS
        {
            get { return string.Format("{0}/{1}", ServiceEndpointBase, settings.ServiceSuffixWMTS); }
        }

        public static string ServiceEndpointLibrary
        {
            get { return string.Format("{0}/{1}", ServiceEndpointBase, settings.ServiceSuffixLibrary); }
        }

        public static string ServiceEndpointRestCatalog
        {
            get { return string.Format("{0}/{1}", ServiceEndpointBase, settings.ServiceSuffixRestCatalog); }
        }

        public static string ServiceOperationsOverride
        {
            get { return settings.ServiceOperationsOverride; }
        }

        public static bool UseServiceOperationsOverride
        {
            get { return settings.UseServiceOperationsOverride; }
        }

        public static string FeatureProfileStandard
        {
            get { return settings.FeatureProfileStandard; }
        }

        public static string FeatureProfileSourcePackage
        {
            get { return settings.FeatureProfileSourcePackage; }
        }

        public static int MaximumWFSFeatures
        {
            get { return settings.MaximumWFSFeatures; }
            set { settings.MaximumWFSFeatures = value; }
        }

        public static string MosaicId
        {
            get { return settings.MosaicId; }
            set { settings.MosaicId = value.Trim(); }
        }
        /// <summary>
        /// A blank or whitespace MosaicId maps to Guid.Empty. Any other text goes to the Guid
        /// constructor, which throws on text that is not a GUID, and ValidateDialog catches that
        /// exception.
        /// </summary>
        public static Guid MosaicIdGuid
        {
            get
            {
                if(string.IsNullOrWhiteSpace(MosaicId))
                {
                    return Guid.Empty;
                }
                else
                {
                    return new Guid(MosaicId);
                }
            }
        }
        public static bool SourcePackageChecked
        {
            get { return settings.SourcePackageChecked; }
            set { settings.SourcePackageChecked = value; }
        }

        /// <summary>
        /// The setter changes the static field only and raises no change notification, so bound
        /// views do not refresh.
        /// </summary>
        public static bool IsGovernmentAccount
        {
            get { return isGovernmentAccount; }
            set 
			{ 
				if (isGovernmentAccount == value)
	                return;
				else 
					isGovernmentAccount = value;
			}
        }

        /// <summary>
        /// Reads the WMTS service, so it is only meaningful after that service has connected.
        /// OnLoginSuccess uses it to decide whether the Visnav menu is shown.
        /// </summary>
        public bool AllowedVisnavLayer
        {
            get { return ogcWmtsService.AllowedVisnavLayer; }
        }

        /// <summary>
        /// Assigned at the start of each LogIn from the current synchronization context, so it is
        /// null until the first login.
        /// </summary>
        public static TaskScheduler UITaskScheduler { get; private set; }

        /// <summary>
        /// Raises PropertyChanged only when the value actually changes, which avoids redundant UI
        /// updates.
        /// </summary>
        public bool IsBusy
        {
            get
			{
				return isBusy;
			}
			set
            {
				if (isBusy == value)
                    return;
                isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }

        public string BusyMessage
        {
            get
			{
				return busyMessage;
			}
			set
            {
				if (busyMessage == value)
                    return;
                busyMessage = value;
                RaisePropertyChanged("BusyMessage");
            }
        }

        /// <summary>
        /// A computed property with no backing field, so LogOut, OnLoginError and OnLoginSuccess
        /// raise its change explicitly whenever either input may have moved.
        /// </summary>
        public bool ShowSourcePackageMessage
        {
            get { return (LogInChecked && SourcePackageChecked); }
        }

        public string LogInBtnContent
        {
            get
			{
				return logInBtnContent;
			}
			set
            {
				if (logInBtnContent == value)
                    return;
                logInBtnContent = value;
                RaisePropertyChanged("LogInBtnContent");
            }
        }
        private string logInBtnContent = "Log In";

        /// <summary>
        /// ValidateDialog runs for both directions, so even a log-out is refused while the dialog
        /// holds an invalid connect ID or URL.
        /// </summary>
        public bool LogInChecked
        {
            get
			{
				return logInChecked;
			}
			set
            {
                // true would indicate the user is logging in
                // false indicates they want to log out

				if (logInChecked == value)
                    return;

                // validate that all required information is present
                bool requiredInfoPresent = ValidateDialog();

                // if required info isn't present, leave the value unchanged
                if (!requiredInfoPresent)
                {
                    // Returning without raising PropertyChanged leaves the bound toggle in its new
                    // visual state while the stored value stays unchanged.
                    return;
                }

                logInChecked = value;
                RaisePropertyChanged("LogInChecked");
                // CanChangeSettings depends on LogInChecked, so both notifications must go out
                // together.
                RaisePropertyChanged("CanChangeSettings");

                if (logInChecked)
                {
                    // LogIn is async void, so this setter returns at LogIn's first await, before
                    // the connection result is known.
                    LogIn();
                }
                else
                {
                    LogOut();
                }
            }
        }

        /// <summary>
        /// Settings fields stay editable only while logged out, because the services were connected
        /// with the values in place at login.
        /// </summary>
        public bool CanChangeSettings
        {
            get
            {
                // user can change settings if user isn't logged in
                return !LogInChecked;
            }
        }

        public static bool EnableCredentialsChecked
        {
            get { return settings.EnableCredentialsChecked; }
            set { settings.EnableCredentialsChecked = value; }
        }

        public string Encrypted
        {
            get { return settings.Encrypted; }
            set { settings.Encrypted = value; }
        }

        /// <summary>
        /// Built lazily once as a two-item list, government base first and commercial base second,
        /// and cached for later reads.
        /// </summary>
        public IEnumerable ServiceEndpoints
        {
            get
            {
                if (serviceEndpoints == null)
                {
                    serviceEndpoints = new List<string>() { settings.ServiceEndpointBaseGov, settings.ServiceEndpointBaseCommercial };
                }
                return serviceEndpoints;
            }
        }

        /// <summary>
        /// Both null checks are needed: the service can be absent, and its layer stays null until
        /// LoadInclusionAreaLayer has finished.
        /// </summary>
        public bool InclusionAreasAvailable
        {
            get { return ((gsService != null) && (gsService.InclusionAreaWfsLayer != null)); }
        }

        public bool DemLayerToggledOn
        {
            get { return WeltaTo.ImageConnect.View.ButtonDemLayer.ToggleState; }
        }

        /// <summary>
        /// Unlike the LogInChecked setter, this command calls LogIn directly, skipping
        /// ValidateDialog and leaving LogInChecked unchanged.
        /// </summary>
        private RelayCommand logInCommand;
        public RelayCommand LogInCommand
        {
            get
            {
                if (logInCommand == null)
                {
                    logInCommand = new RelayCommand(LogIn);
                }
                return logInCommand;
            }
        }

        /// <summary>
        /// Performs some basic validations prior to logging in
        /// This method does not mutate the settings state
        /// </summary>
        /// <returns></returns>
        private bool ValidateDialog()
        {
            // A null or malformed ConnectId makes the Guid constructor throw, and the empty catch
            // leaves guidValid false. An all-zero GUID parses but is rejected as well.
            bool guidValid = false;
            try
            {
                Guid guid = new Guid(ConnectId);
                guidValid = (guid != Guid.Empty);
            }
            catch (Exception e)
            {
            }

            if (!guidValid)
            {
                WeltaTo.ImageConnect.View.ExceptionDialog.DisplayDialog("The connect ID is not valid.");
                return false;
            }


            // Whitespace-only values count as empty, so a user name of spaces fails the check
            // below.
            bool emptyUsername = (Username == null || Username.Trim() == "");
            bool emptyPassword = (Password == null || Password.Trim() == "");

            // Credentials are required only when the Enable Credentials option is checked;
            // otherwise empty values pass.
            if (EnableCredentialsChecked)
            {
                if (emptyUsername || emptyPassword)
                {
                    WeltaTo.ImageConnect.View.ExceptionDialog.DisplayDialog("Both username and password must be " +
                        "entered.  Uncheck Enable Credentials if you are not specifying username and password."
                        );

                    return false;
                }
            }


            // If the user wants to use a source package, check to ensure a valid source package ID has been specified
            if (SourcePackageChecked)
            {
                // MosaicIdGuid can throw on malformed text, and that exception is caught here. A
                // blank id yields Guid.Empty and fails the check just like malformed text.
                guidValid = false;
                try
                {
                    Guid guid = MosaicIdGuid;
                    guidValid = (guid != Guid.Empty);
                }
                catch (Exception e)
                {
                }

                if (!guidValid)
                {
                    WeltaTo.ImageConnect.View.ExceptionDialog.DisplayDialog("The source package ID is invalid.  " +
                        "If you do not want to use a source package then uncheck the Use Source Package checkbox.");
                    return false;
                }
            }

            // Make sure ServiceEndpointBase begins with proper scheme (i.e. https or http)
            try
            {
                // The Uri(string) constructor accepts only absolute URIs. A relative string, bad
                // syntax or null throws and is reported with the raw value.
                var uri = new Uri(ServiceEndpointBase);
            }
            catch (Exception e)
            {
                WeltaTo.ImageConnect.View.ExceptionDialog.DisplayDialog("The service endpoint URL is invalid:  " + ServiceEndpointBase);
                return false;
            }


            // Reaching this point means the connect ID, the credentials when required, the source
            // package ID when required and the base URL have all passed.
            return true;
        }


        /// <summary>
        /// Runs on the UI thread: the scheduler and dispatcher captured here are later used to
        /// marshal work back to it. Completion is reported only through OnLoginSuccess or
        /// OnLoginError.
        /// </summary>
        public async void LogIn()
        {
            logger.Info("Logging in.  IsGovernmentAccount=" + IsGovernmentAccount); 
            var catalogItemsViewModel = SimpleIoc.Default.GetInstance<CatalogItemsViewModel>();

            // hold onto the task scheduler of the UI thread so that it is possible to marshal UI operations to the
            // correct thread
            UITaskScheduler = TaskScheduler.FromCurrentSynchronizationContext();

            {
                ArcMapTileCache.InitCachePath();

                // remove old log files
                AddInLogging.DeleteOldLogs();

                // Hooks the document handlers at the end of this file; LogOut unhooks them through
                // UnWireDocEvents.
                WireDocEvents();

                this.dispatcher = Dispatcher.CurrentDispatcher;


                // Verify that the data frame spatial reference is set to web mercator.  If not, then set it.
                var map = AddInEnvironment.Map;
                var spatialRef = map.SpatialReference;
                // A FactoryCode of 0 means the spatial reference has no registered code (for
                // example a custom system), so it is handled the same as a missing one and
                // replaced with the default SRID.
                if ((spatialRef == null) || (spatialRef.FactoryCode == 0))
                {
                    // Some layers can't be changed because an editing session is active.
                    if (ArcMap.Editor.EditState != ESRI.ArcGIS.Editor.esriEditState.esriStateNotEditing)
                    {
                        WeltaTo.ImageConnect.View.ExceptionDialog.DisplayDialog("The data frame does not have a " +
                            "spatial reference system set.  Normally ImageConnect would set the data frame's spatial" +
                            " reference system to Web Mercator in this situation.  However an editing session is currently" +
                            " active and ArcMap does not allow the spatial reference system to be changed when editing is" +
                            " in progress.  The ImageConnect login process will continue but WeltaTo WMTS layers" +
                            " will likely not display correctly with other layers.\r\n\r\n" +
                            "In general you should log in to ImageConnect before starting an editing session.  Or if you" +
                            " have an active editing session then set the data frame's spatial reference system before" +
                            " logging in to ImageConnect.");
                    }
                    else
                    {
                        // Only done when no edit session is active, because ArcMap rejects spatial
                        // reference changes while editing.
                        map.SpatialReference = ArcGisUtility.Utility.CreateSpatialReferenceBySRID(AddInEnvironment.DEFAULT_MAP_SRID);
                    }
                }


                BusyMessage = "Connecting to imagery service.";
                // The busy message is set before IsBusy so the busy indicator shows the right text
                // as soon as it appears.
                IsBusy = true;

                logger.Info("Connecting to WFS for connectId " + ConnectId + " credentials=" + (Credential == null));

                // Credential is rebuilt on every login, so a stale credential from an earlier
                // session is never reused. Null values fall through to an anonymous connection.
                if (EnableCredentialsChecked && (Username != null) && (Password != null))
                {
                    Credential = new NetworkCredential(Username, Password);
                }
                else
                {
                    logger.Info("Connecting without credentials");

                    Credential = null;
                }

                // Its token goes only to the inclusion-area load; the WFS and WMTS connect calls
                // take no token.
                CancellationTokenSource cts = new CancellationTokenSource();

                // All three tasks start at once and run concurrently, so total wait is about the
                // slowest of them, capped by LoginTimeout (30 seconds by default).
                Task ogcWfsConnectTask = ogcWfsService.ConnectAsync(ServiceEndpointWFS, ConnectId, Credential);
                Task ogcWmtsConnectTask = ogcWmtsService.ConnectAsync(ServiceEndpointWMTS, ConnectId, Credential);
                Task inclusionAreaWfsLayerTask = gsService.LoadInclusionAreaLayer(ServiceEndpointWFS, WfsFeatureTypeNamespace, "InclusionArea", ConnectId, Credential, cts.Token);

                // Wait for a longer delay assigned to the timeout if WFS or WMTS or slow to open.
                Task delayTask = TaskEx.Delay(LoginTimeout);


                // Wait for the delay or all tasks to finish (whichever is first).
                var firstFinished = await TaskEx.WhenAny(delayTask, TaskEx.WhenAll(ogcWfsConnectTask, ogcWmtsConnectTask, inclusionAreaWfsLayerTask));

                try
                {
                    // When the first task finished, if it is the Delay task then WFS or WMTS timed out.
                    if (firstFinished == delayTask)
                    {
                        logger.Info("Delay task finished first");
                        // Cancels only the inclusion-area load. The WFS and WMTS calls keep
                        // running, but their results are no longer awaited.
                        cts.Cancel();
                        throw new Exception("Accessing WFS services timed out");
                    }

                    // Wait for the first finished task.
                    await firstFinished;

                    // Awaiting the WhenAll task rethrows the first fault of any of the three
                    // tasks, so this line is reached only when all of them completed without
                    // error.
                    OnLoginSuccess();
                }
                catch (Exception e)
                {
                    var exception = (e ?? firstFinished.Exception);

                    if (exception != null)
                    {
                        Utility.LogException(logger, exception);

                        ExceptionDialog.DisplayDialog("Could not connect to RALVENIX services.", exception);
                    }
                    // Error handling resets the toggle, which in turn runs LogOut, so a failed
                    // login also unhooks document events and gets fresh services.
                    OnLoginError();
                }
            }
        }

        /// <summary>
        /// Runs synchronously: it notifies listeners, resets the library view, swaps in new service
        /// instances, and turns off the DEM display.
        /// </summary>
        public void LogOut()
        {
            logger.Info("Logging out");

            // unwire events
            UnWireDocEvents();

            // The payload is unused; receivers key only on the LOGGED_OUT token.
            MessengerInstance.Send<string>(string.Empty, NotificationTokens.LOGGED_OUT);
            
            // Reset the contents of the ShowMyLibraryItemsView
            SimpleIoc.Default.GetInstance<ShowMyLibraryItemsViewModel>().OnLoggedOut();


            // reregister ioc objects so that fresh ioc objects are ready for another login
            logger.Info("Reregistering ioc objects");
            var viewModelLocator = new ViewModelLocator();
            // Reregister gives the container new service instances, and the three lines below take
            // them so the next LogIn starts from a clean state.
            viewModelLocator.Reregister();

            ogcWfsService = SimpleIoc.Default.GetInstance<IOGCWFSService>();
            ogcWmtsService = SimpleIoc.Default.GetInstance<IOGCWMTSService>();
            gsService = SimpleIoc.Default.GetInstance<IGeoServerService>();

            LogInBtnContent = "Log In";

            RaisePropertyChanged("ShowSourcePackageMessage");

            // The service is stopped before elevation display is disabled, so no further DEM
            // updates arrive after the display is switched off.
            DemLayerService.Stop();
            DemLayerService.EnableElevationDisplay(false);

            logger.Info("User '" + Username + "' (ConnectID " + ConnectId + ") logged out.");
        }

        private void OnLoginError()
        {
            // Because the flag is still true after a failed connect, this assignment goes through
            // the LogInChecked setter, which calls ValidateDialog and then LogOut.
            LogInChecked = false;
            IsBusy = false;
            

            RaisePropertyChanged("ShowSourcePackageMessage");

            if (!EnableCredentialsChecked)
            {
                logger.Info("Connection to WMTS/WFS failed for connectID " + ConnectId + " (no credentials)");
            }
            else
            {
                logger.Info("Connection to WMTS/WFS failed for connectID " + ConnectId + ", username " + Username);
            }
        }

        /// <summary>
        /// Called only after all three connect tasks have succeeded. It updates the UI, notifies
        /// other components, saves settings and switches on login-dependent menus.
        /// </summary>
        private void OnLoginSuccess()
        {
            logger.Info("OnLoginSuccess");

            LogInBtnContent = "Log Out";

            // With a source package the dialog stays open and busy until SOURCE_PACKAGE_FETCHED
            // arrives and OnSourcePackageFetched closes it.
            if (SourcePackageChecked)
            {
                // change busy message for source package
                BusyMessage = "Retrieving source package contents.";
            }
            else
            {
                // close connection settings
                CloseConnectionSettings();
            }

            RaisePropertyChanged("MosaicId");

            RaisePropertyChanged("ShowSourcePackageMessage");

            // The UI dispatcher travels with the LOGGED_IN message so receivers can marshal their
            // UI work onto the correct thread.
            var message = new NotificationMessage<Dispatcher>(dispatcher, string.Empty);
            MessengerInstance.Send<NotificationMessage<Dispatcher>>(message, NotificationTokens.LOGGED_IN);

            // Setup items after successfully logging in.
            (SimpleIoc.Default.GetInstance<ILibraryService>() as RestSharpLibraryService).OnLoggedIn();

            SimpleIoc.Default.GetInstance<ShowMyLibraryItemsViewModel>().OnLoggedIn();
            (SimpleIoc.Default.GetInstance<ICatalogService>() as RestSharpCatalogService).OnLoggedIn();

            // encrypt the password for saving
            EncryptPassword();

            // Save settings.
            settings.Save();

            // Only show the Visnav menu if the user has access to the Visnav WMTS layer.
            VisnavLayerService.DisplayVisnavMenu(AllowedVisnavLayer);


            // The RPM download menu is shown only for government accounts, based on the static
            // flag as it stands at login.
            DownloadRpmImagery.DisplayDownloadRpmMenu(IsGovernmentAccount);


            // Display is switched on from the button's toggle state before UpdateDemLayer, so the
            // update applies to the current toggle setting.
            DemLayerService.EnableElevationDisplay(ButtonDemLayer.ToggleState);

            // Enable elevation display before updating the elevation info.
            DemLayerService.UpdateDemLayer();

            // Username is blanked after settings.Save(), so the stored user name changes only when
            // settings are saved again.
            if (!EnableCredentialsChecked)
            {
                logger.Info("Connection to WMTS/WFS successful for connectID " + ConnectId + " (no credentials)");

                // blank out the username so that the log file doesn't contain it
                Username = "";
            }
            else
            {
                logger.Info("Connection to WMTS/WFS successful for connectID " + ConnectId + ", username " + Username);
            }

            if (SourcePackageChecked)
            {
                logger.Info("MosaicID = " + MosaicId);
            }
            else
            {
                logger.Info("MosaicID not specified or ignored.  Use source package not checked.");
            }
            logger.Info("Plugin Version = " + ThisAddIn.Version);
            logger.Info("Plugin Date = " + ThisAddIn.Date);
            logger.Info("ImageConnect assembly version = " + Assembly.GetExecutingAssembly().GetName().Version);
        }

        /// <summary>
        /// A null or empty password stores an empty string, which overwrites any cipher text from
        /// an earlier session.
        /// </summary>
        private void EncryptPassword()
        {
            string cipherText = string.Empty;

            if (!string.IsNullOrEmpty(Password))
            {
                cipherText = Encryption.Encrypt(Password, Encryption.secretPhrase);
            }

            settings.Encrypted = cipherText;
        }

        private Action<string> onSourcePackageFetched;
        /// <summary>
        /// The message text is ignored; the token alone tells that source package loading finished,
        /// so the dialog can close.
        /// </summary>
        private void OnSourcePackageFetched(string msg)
        {
            CloseConnectionSettings();
        }

        private Action<Exception> onErrorOccurred;
        private void OnErrorOccurred(Exception ex)
        {
            // Prefers the inner exception's message, falls back to the outer message, and uses an
            // empty string when ex is null.
            string details = (ex != null && ex.InnerException != null) ? ex.InnerException.Message : (ex != null ? ex.Message : string.Empty);
            AddInEnvironment.HandleICError("ImageConnect error occurred.", ex, details);
            // Any reported error resets the login state, which also logs out if the flag was still
            // set.
            OnLoginError();
        }

        private void CloseConnectionSettings()
        {
            Action closeConnectionSettingsAction = () =>
            {
                MessengerInstance.Send<string>(string.Empty, NotificationTokens.CLOSE_CONNECTION_SETTINGS);
            };

            // BeginInvoke queues the close message on the UI dispatcher and returns at once.
            // IsBusy is therefore cleared before the dialog actually closes.
            dispatcher.BeginInvoke(closeConnectionSettingsAction, null);

            // no longer busy
            IsBusy = false;
        }

        #region IDocumentEvents

        /// <summary>
        /// Shared by the close, open and new document handlers. Clearing the flag goes through the
        /// setter, which validates the dialog and then runs LogOut synchronously.
        /// </summary>
        private void OnDocChanged()
        {
            logger.Info("Document changed");

            if (LogInChecked)
            {
                // log out, however don't wait for completion
                LogInChecked = false;
            }
        }

        private void docEvents_CloseDocument()
        {
            OnDocChanged();

            // We want to delete any cached images here because we no longer know the ArcGIS document id.
            logger.Info("Document closing.  Deleting tile caches");
            // Runs after the log-out in OnDocChanged, so the DEM and tile caches are deleted only
            // once the session has been torn down.
            WeltaTo.ImageConnect.Services.DemLayerService.DeleteDemFileCache();
            ArcMapTileCache.DeleteMapCacheFolder();
        }

        private void docEvents_OpenDocument()
        {
            OnDocChanged();
        }

        private void docEvents_NewDocument()
        {
            OnDocChanged();
        }

        /// <summary>
        /// Only logs the event; changing maps neither logs out nor clears caches.
        /// </summary>
        private void docEvents_MapsChanged()
        {
            logger.Info("IDocumentEvents.MapsChanged");
        }
        #endregion
    }
}
