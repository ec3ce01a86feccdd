using System;
using System.Reflection;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geometry;
using log4net;
using WeltaTo.ImageConnect.Models;
using WeltaTo.ImageConnect.ViewModel;

namespace WeltaTo.ImageConnect
{
    /// <summary>
    /// The ArcMap environment of the add-in: the application, its focus map, the spatial references and date formats
    /// the add-in works in, error reporting and the add-in's windows.  WPF types stay inside method bodies, so that
    /// callers run where WPF does not until a window is really shown.
    /// </summary>
    public static class AddInEnvironment
    {
        private static readonly ILog logger = AddInLogging.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // The map (data frame) is kept in Web Mercator, the system of the WMTS tiles.
        public const int DEFAULT_MAP_SRID = 3857;
        // Geographic WGS 84: the system of catalog queries and library requests.
        public const int DEFAULT_SRID = 4326;

        public const string ISO_8601_DateUTC_Format = "yyyy-MM-dd";
        public const string ISO_8601_DateTimeUTC_Format = "yyyy-MM-dd'T'HH:mm:ss'Z'";

        private static TreeViewListen tocListener;
        private static ViewModelLocator viewModelLocator;

        public static IApplication Application
        {
            get { return ArcMap.Application; }
        }

        public static IMap Map
        {
            get { return ArcMap.Document.FocusMap; }
        }

        public static IActiveView ActiveView
        {
            get { return ArcMap.Document.ActiveView; }
        }

        public static ISpatialReference DefaultSREF
        {
            get { return ArcGisUtility.Utility.CreateSpatialReferenceBySRID(DEFAULT_SRID); }
        }

        /// <summary>
        /// The extent shown by the focus map and the size of its display in pixels.
        /// </summary>
        public static void GetCurrentDisplayBounds(out IEnvelope envelope, out int deviceWidth, out int deviceHeight)
        {
            IDisplayTransformation trans = ((IActiveView)Map).ScreenDisplay.DisplayTransformation;
            envelope = trans.FittedBounds;
            tagRECT rect = trans.DeviceFrame;
            deviceWidth = Math.Abs(rect.right - rect.left);
            deviceHeight = Math.Abs(rect.bottom - rect.top);
        }

        public static void HandleICError(string message, Exception ex = null, string details = null)
        {
            if (!string.IsNullOrEmpty(details))
            {
                message = message + Environment.NewLine + Environment.NewLine + details;
            }
            logger.Error(message, ex);
            ShowExceptionDialog(message, ex);
        }

        private static void ShowExceptionDialog(string message, Exception ex)
        {
            if (ex == null)
                View.ExceptionDialog.DisplayDialog(message);
            else
                View.ExceptionDialog.DisplayDialog(message, ex);
        }

        /// <summary>
        /// Starts, once, the table of contents listener that passes the selected layer on to the catalog items view model.
        /// </summary>
        public static void OneTimeStartup()
        {
            if (tocListener != null)
                return;

            tocListener = new TreeViewListen();
            // Before login (and after logout) there is no footprint layer to show a selection in.
            tocListener.TocSelectionChanged += (sender, args) => { if (Locator.ConnectionSettings.LogInChecked) Locator.CatalogItems.UpdateDefaultImageSelection(args.Layer); };
            try
            {
                tocListener.SubclassTOC();
            }
            catch (Exception ex)
            {
                logger.Error("Could not listen to the table of contents", ex);
            }
        }

        public static void OpenAddToLibraryWindow()
        {
            var view = new View.AddToLibraryView { DataContext = Locator.AddtoLibrary };
            new System.Windows.Interop.WindowInteropHelper(view).Owner = new IntPtr(Application.hWnd);
            view.ShowDialog();
        }

        public static void OpenAddToLibrarySuccessWindow()
        {
            var view = new View.AddToLibrarySuccessWindow();
            new System.Windows.Interop.WindowInteropHelper(view).Owner = new IntPtr(Application.hWnd);
            view.Show();
        }

        public static void OpenShowMyLibraryItemsWindow()
        {
            var view = new View.ShowMyLibraryItemsView();
            new System.Windows.Interop.WindowInteropHelper(view).Owner = new IntPtr(Application.hWnd);
            view.ShowDialog();
        }

        public static void OpenViewMetadataWindow(CatalogFeature feature)
        {
            var view = new View.ViewMetadataView { DataContext = new ViewMetadataViewModel(feature) };
            new System.Windows.Interop.WindowInteropHelper(view).Owner = new IntPtr(Application.hWnd);
            view.Show();
        }

        // The view model locator (registering the view models on first use); its properties give the current instances.
        private static ViewModelLocator Locator
        {
            get { return viewModelLocator ?? (viewModelLocator = new ViewModelLocator()); }
        }
    }
}
