using ESRI.ArcGIS.esriSystem;

namespace WeltaTo.ImageConnect
{
    /// <summary>
    /// Designer class of the DiagitalGlobe add-in extension.
    /// </summary>
    internal static class ThisAddIn
    {
        #region "Constants for Namespace and Name
        /// <summary>
        /// Add-in name.
        /// </summary>
        internal static string Name
        {
            get
            {
                return "ImageConnect";
            }
        }
        #endregion

        #region "Add-in ID"
        internal static string AddInID
        {
            get { return "{D275CEE5-3604-4D92-AC19-01D4422D6C10}"; }
        }
        #endregion
        #region "Company"
        internal static string Company
        {
            get { return "WeltaTo"; }
        }
        #endregion
        #region "Version and Description and Author and Date"
        internal static string Version
        {
            get { return "6.2"; }
        }
        internal static string Description
        {
            get { return "WeltaTo ImageConnect"; }
        }
        internal static string Author
        {
            get { return "WeltaTo Cloud Services"; }
        }
        internal static string Date
        {
            get { return "4/21/2017"; }
        }
        #endregion

        // extension to convert string GUID into UID used by Add-in framework

        internal static UID ToUID(this string id)
        {
            UID uid = new UIDClass();
            uid.Value = id;
            return uid;
        }

        /// <summary>
        /// IDs as defined in Config.esriAddinX.
        /// </summary>
        internal class IDs
        {
            internal static string WeltaTo_ImageConnect_View_ButtonShowConnectionSettings
            {
                get { return "ImageConnect_ButtonShowConnectionSettings"; }
            }

            internal static string WeltaTo_ImageConnect_View_ButtonFilterImagery
            {
                get { return "WeltaTo_ImageConnect_ButtonFilterImagery"; }
            }

            internal static string WeltaTo_ImageConnect_View_ButtonDownloadDefaultImagery
            {
                get { return "WeltaTo_ImageConnect_ButtonDownloadDefaultImagery"; }
            }

            internal static string WeltaTo_ImageConnect_View_ButtonDownloadRpm
            {
                get { return "WeltaTo_ImageConnect_ButtonDownloadRpm"; }
            }

            internal static string WeltaTo_ImageConnect_View_ButtonDisplayVisnav
            {
                get { return "WeltaTo_ImageConnect_ButtonVisnav"; }
            }

            internal static string WeltaTo_ImageConnect_View_ButtonVisnavLegend
            {
                get { return "WeltaTo_ImageConnect_ButtonVisnavLegend"; }
            }

            internal static string WeltaTo_ImageConnect_View_ButtonShowMyLibraryItems
            {
                get { return "ImageConnect_ButtonShowMyLibraryItems"; }
            }

            internal static string WeltaTo_ImageConnect_View_ButtonAddToLibraryBySelection
            {
                get { return "ImageConnect_ButtonAddToLibraryBySelection"; }
            }

            internal static string WeltaTo_ImageConnect_View_ButtonAddToLibraryByExtent
            {
                get { return "ImageConnect_ButtonAddToLibraryByExtent"; }
            }

            internal static string WeltaTo_ImageConnect_View_ButtonShowInclusionArea
            {
                get { return "WeltaTo_ImageConnect_ButtonShowInclusionArea"; }
            }


            internal static string WeltaTo_ImageConnect_View_ButtonDownloadInclusionArea
            {
                get { return "WeltaTo_ImageConnect_ButtonDownloadInclusionArea"; }
            }

            internal static string WeltaTo_ImageConnect_View_ButtonGettingStarted
            {
                get { return "WeltaTo_ImageConnect_ButtonGettingStarted"; }
            }


            internal static string WeltaTo_ImageConnect_View_ButtonRalvenixPortal
            {
                get { return "WeltaTo_ImageConnect_ButtonRalvenixPortal"; }
            }

            internal static string WeltaTo_ImageConnect_View_ButtonAbout
            {
                get { return "WeltaTo_ImageConnect_ButtonAbout"; }
            }

            internal static string WeltaTo_ImageConnect_View_ButtonViewMetadata
            {
                get { return "WeltaTo_ImageConnect_ButtonViewMetadata"; }
            }

            internal static string WeltaTo_ImageConnect_View_ButtonAddToLibrary
            {
                get { return "WeltaTo_ImageConnect_ButtonAddToLibrary"; }
            }

            internal static string WeltaTo_ImageConnect_View_ButtonDemLayer
            {
                get { return "WeltaTo_ImageConnect_ButtonDemLayer"; }
            }

            internal static string WeltaTo_ImageConnect_View_ButtonCopyElevation
            {
                get { return "WeltaTo_ImageConnect_ButtonCopyElevation"; }
            }

            internal static string WeltaTo_ImageConnect_View_ImageFilterWindow
            {
                get { return "WeltaTo_ImageConnect_ImageFilterWindow"; }
            }

            internal static string WeltaTo_ImageConnect_View_VisnavLegendWindow
            {
                get { return "WeltaTo_ImageConnect_VisnavLegendWindow"; }
            }

            internal static string WeltaTo_ImageConnect_View_MainWindow
            {
                get { return "WeltaTo_ImageConnect_MainWindow"; }
            }

            internal static string WeltaTo_ImageConnect_WfsEditorExtension
            {
                get { return "WeltaTo_ImageConnect_WfsEditorExtension"; }
            }


        }
    }
}
