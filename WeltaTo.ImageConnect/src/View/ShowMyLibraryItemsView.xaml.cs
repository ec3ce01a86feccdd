/*
 * Code-behind for the library window, a grid of orders whose rows expand to list each order's
 * items, with Download buttons at both levels. Each download handler reads the bound model from
 * the clicked button and works out a suggested file name and a filter index, from the order's
 * options or from the item's name. It then shows a save dialog. When the user confirms, it starts
 * a background task that passes the request id, an optional item id, the path and a new progress
 * object to the shared ShowMyLibraryItemsViewModel taken from SimpleIoc. Refresh asks that same
 * view model to reload.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using log4net;
using WeltaTo.ImageConnect.Services;
using System.Threading.Tasks;
using System.Net.Http;
using WeltaTo.ImageConnect.Models;
using GalaSoft.MvvmLight.Ioc;
using WeltaTo.ImageConnect.ViewModel;
using System.IO;
using Microsoft.Win32;

namespace WeltaTo.ImageConnect.View
{
    /// <summary>
    /// Interaction logic for ShowMyLibraryItems.xaml
    /// </summary>
    public partial class ShowMyLibraryItemsView : Window
    {
        private static Properties.Settings settings = Properties.Settings.Default;
        /// <summary>
        /// log4net logger for this type, written to when a background download throws.
        /// </summary>
        private static readonly ILog logger = AddInLogging.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
      
        public ShowMyLibraryItemsView()
        {
            // Perform binding
            this.InitializeComponent();
            this.DataContext = SimpleIoc.Default.GetInstance<ShowMyLibraryItemsViewModel>();
        }

        /// <summary>
        /// 
        ///   Close this dialog
        /// 
        /// </summary>

        private void Close_Btn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 
        ///   On the click to +/-, show/hide the correct row
        /// 
        ///   Note: In xaml the Details Template contains a Collapsed grid which 
        ///   contains details for the library item
        /// 
        /// </summary>

        private void ShowHideDetails(object sender, RoutedEventArgs e)
        {
            var btn = (Button)e.Source;

            // Start at the button
            Visual child = sender as Visual;
            
            // Walk up the tree to find the row containing the button (see xaml)
			while (child != null)
			{
				// The walk stops at the first DataGridRow ancestor; if there is none, GetParent
				// reaches the root, child becomes null and the click changes nothing.
				if (child is DataGridRow)
				{
					DataGridRow row = (DataGridRow)child;

                    // Show or hide the details template section
					row.DetailsVisibility = row.DetailsVisibility == Visibility.Visible
											? Visibility.Collapsed : Visibility.Visible;

                    // The label follows the new state: '-' while details are shown and '+' while
                    // they are collapsed, which matches the '+' the cell template starts with.
                    if (row.DetailsVisibility == Visibility.Visible)
                        btn.Content = "-";
                    else
                        btn.Content = "+";

                    // Found it, stop looking
                    break;
				}

                // This element is not a row, so the walk steps to its visual parent; the as cast
                // turns a non-Visual parent into null, which ends the loop.
                child = VisualTreeHelper.GetParent(child) as Visual;
			}
        }

        private void Button_Download(object sender, RoutedEventArgs e)
        {
            var btn = (Button)e.Source; //sender;

            // Each grid row's DataContext is a LibraryResponse and the cell button inherits it;
            // the cast throws if the button is bound to anything else.
            var libraryResponse = ((LibraryResponse)btn.DataContext);
            // Get request id
            var requestId = libraryResponse.id;
            
            var requestName = libraryResponse.name;

            // A null result means no recognized compression option. It makes the filter index 3
            // (All Files) and skips the extension rewrite below.
            var compression = getCompressionType(libraryResponse.requestOptions);

            var filterIndex = getDownloadItemExtensionFilterIndex(compression);

            var saveFileDialog = new Microsoft.Win32.SaveFileDialog();

            // The order of these entries fixes the 1-based indexes returned by
            // getDownloadItemExtensionFilterIndex: zip 1, tar 2, All Files 3.
            saveFileDialog.Filter = "Zip Archive (.zip)|*.zip|TAR Archive (*.tar)|*.tar|All Files (*.*)|*.*";

            // If archive type has been chosen, append the extension
            if (compression != null)
            {
                // Example: an order named 'Order42' with compression 'zip' suggests 'Order42.zip'.
                saveFileDialog.FileName = replaceFilenameExtension(requestName, compression);
            }
            // Else if the archive type has not been chosen, and the order has one image AND a text file
            // Set the Filename to the image id.
            // When I see this structure I will assume the request is for a single image, with a requested text file
            else if (libraryResponse.requestItems != null && libraryResponse.requestItems.Count == 1
                && libraryResponse.requestItems[0].LibraryRequestItem != null && libraryResponse.requestItems[0].LibraryRequestItem.Count == 1)
            {
                // Exactly one request item that holds exactly one library item: the dialog
                // suggests that item's own name instead of the order's.
                saveFileDialog.FileName = libraryResponse.requestItems[0].LibraryRequestItem[0].name;
            }
            // Else the request must be a single product, no text file
            else
            {
                saveFileDialog.FileName = requestName;
            }

            saveFileDialog.FilterIndex = filterIndex;
            
            var result = saveFileDialog.ShowDialog();
            // ShowDialog returns a nullable bool. Only an explicit true (Save pressed) starts a
            // download; cancelling gives false and nothing happens.
            if (result != null && (bool)result)
            {
                var filePath = saveFileDialog.FileName;
                IDownloadProgress progress = new DownloadProgressService();
                // downloadFile runs on a thread-pool thread so the UI stays responsive. The task
                // is never awaited, and a null itemId asks for the whole order.
                var task = Task<string>.Factory.StartNew(() => { return this.downloadFile(filePath, requestId, progress, null); });
            }
        }

        /// <summary>
        /// Background worker shared by both download buttons: a null itemId downloads the whole
        /// order, otherwise it downloads only that item. Exceptions are logged and reported instead
        /// of rethrown, and filePath is returned whether the download succeeded or not.
        /// </summary>
        private string downloadFile(string filePath, int requestId, IDownloadProgress progress, int? itemId)
        {
            try
            {
                // Resolves the same view model instance through the SimpleIoc container, so
                // downloads and Refresh act on one shared object.
                var myLibraryViewModel = SimpleIoc.Default.GetInstance<ShowMyLibraryItemsViewModel>();
                myLibraryViewModel.DownloadLibraryItem(requestId, filePath, progress, itemId);
            }
            catch (Exception ex)
            {
                logger.Error("Error during library item download.", ex);
                AddInEnvironment.HandleICError("Error during download:", ex);
                // This code runs off the UI thread, so closing the progress display is posted to
                // this window's dispatcher instead of being called directly.
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    progress.Close();
                }));
            }
            return filePath;
        }

        /// <summary>
        /// Adds '.' plus extension unless the text after the last '.' already equals it, compared
        /// case-sensitively. Examples: 'scene' with 'zip' gives 'scene.zip', 'scene.zip' with 'zip'
        /// stays 'scene.zip', and 'scene.tar' with 'zip' gives 'scene.tar.zip'.
        /// </summary>
        string replaceFilenameExtension(string fileName, string extension)
        {
            string result = fileName;
            string[] splitFileName = fileName.Split('.');
            // If the filename contains '.', there is a chance it is an extension  
            if (splitFileName.Length > 1)
            {
                // Test if existing extension matches new extension
                if (splitFileName[splitFileName.Length - 1] != extension)
                {
                    // Extension does not match, so append existing subsections beyond the first period
                    for (int i = 0; i < splitFileName.Length - 1; i++)
                    {
                        result += splitFileName[i];
                    }
                    // Then append the requested extension
                    result = fileName + "." + extension;
                }
            }
            // Else, add extension
            else
            {
                result = fileName + "." + extension;
            }
            return result;
        }

        // Refer to DownloadManager.cs document for switch notes
        string getCompressionType(string requestOptions)
        {
            // Options are ';'-separated key=value pairs. The key is compared after ToLower and the
            // value exactly. Example: 'Compression=1;x=y' returns 'zip', and a value of '0'
            // returns 'tar'. An unrecognized value keeps the scan going, so a later compression
            // entry can still match.
            string[] options = requestOptions.Split(';');
            foreach (string option in options)
            {
                string[] keyValuepair = option.Split('=');
                string key = keyValuepair[0].ToLower();
                if ((key) == "compression")
                {
                    var compressionVal = keyValuepair[1];
                    if (compressionVal == "0")
                        return "tar";
                    else if (compressionVal == "1")
                        return "zip";
                    // Else, compression type not recognized, continue attempt
                }
            }
            // If compression value is not recognized, do no return a value
            return null;
        }

        /// <summary>
        /// Returns the text after the last '.', or an empty string when the name has no '.'.
        /// Examples: 'a.b.tif' gives 'tif', 'readme' gives '', and 'name.' also gives '' because
        /// the last split part is empty.
        /// </summary>
        string getFilenameExtension(string fileName)
        {
            string result = fileName;
            string[] splitFileName = fileName.Split('.');
            if (splitFileName.Length > 1)
            {
                result = splitFileName[splitFileName.Length - 1];
            }
            else
            {
                result = "";
            }

            return result;
        }

        // Helper methods to save dialog to conform the downloaded data type to the request's selected compression
        int getDownloadItemExtensionFilterIndex(string extension)
        {
            // Null comes from getCompressionType finding no known compression, so the dialog opens
            // on All Files.
            if (extension == null)
                return 3;

            // Default to all filters
            int index = 1;
            // Case-insensitive, so 'ZIP' also selects index 1.
            switch (extension.ToLower())
            {
                case "zip":
                    index = 1;
                    break;
                case "tar":
                    index = 2;
                    break;
                default:
                    index = 3;
                    break;
            }
            return index;
        }
        // Helper methods to save dialog to conform the downloaded data type to the request's selected compression
        int getDownloadSubItemExtensionFilterIndex(string extension)
        {
            // Default to all filters
            int index = 1;
            // Matches the four-entry item filter list: zip 1, tif 2, txt 3, anything else 4 (All
            // Files), including '' for a name without a '.'. getFilenameExtension never returns
            // null, so ToLower is always called on a string here.
            switch (extension.ToLower())
            {
                case "zip":
                    index = 1;
                    break;
                case "tif":
                    index = 2;
                    break;
                case "txt":
                    index = 3;
                    break;
                default:
                    index = 4;
                    break;
            }
            return index;
        }

        /// <summary>
        /// Item-level download. The button's DataContext is a LibraryRequestItem from the nested
        /// details template, and it carries its parent order's id as libraryRequestId. Example: the
        /// name 'img.tif' gives extension 'tif' and filter index 2.
        /// </summary>
        private void Button_Download_SubItem(object sender, RoutedEventArgs e)
        {
            var btn = (Button)e.Source; //sender;
            
            var libraryRequestItem = ((LibraryRequestItem)btn.DataContext);
            
            // Get request and item ids
            var requestId = libraryRequestItem.libraryRequestId;
            var itemId = libraryRequestItem.id;
            
            var itemName = libraryRequestItem.name;

            var extension = getFilenameExtension(itemName);
            
            var filterIndex = getDownloadSubItemExtensionFilterIndex(extension);

            var saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            
            // These entries must stay in the order assumed by
            // getDownloadSubItemExtensionFilterIndex.
            saveFileDialog.Filter = "Zip Archive (.zip)|*.zip|Image file (.tif)|*.tif|Text File (.txt)|*.txt|All Files (*.*)|*.*";
            saveFileDialog.FileName = libraryRequestItem.name;
            
            saveFileDialog.FilterIndex = filterIndex;
            
            var result = saveFileDialog.ShowDialog();
            if(result != null && (bool)result)
            {
                var filePath = saveFileDialog.FileName;
                IDownloadProgress progress = new DownloadProgressService();
                // Set filename for progress window, this will reflect the user-selected name
                progress.DownloadFilename = filePath;

                // Passing itemId limits the download to this one item of the order.
                var task = Task<string>.Factory.StartNew(() => { return this.downloadFile(filePath, requestId, progress, itemId); });
            }
        }

        /// <summary>
        /// Asks the shared view model to fetch every library response again.
        /// </summary>
        private void Refresh_Btn_Click(object sender, RoutedEventArgs e)
        {
            ShowMyLibraryItemsViewModel showMyLibraryItemsViewModel = SimpleIoc.Default.GetInstance<ShowMyLibraryItemsViewModel>();
            showMyLibraryItemsViewModel.UpdateAllLibraryResponse();
        }
    }
}
