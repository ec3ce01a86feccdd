/*
 * Code-behind for the My Library window. Orders appear as grid rows, and each row's details list
 * the order's items; both levels have Download buttons. Both download handlers take the clicked
 * button's bound model and build a suggested file name and dialog filter index, either from the
 * order's compression option or from the item's extension. If the save dialog is confirmed, they
 * queue background work that calls DownloadLibraryItem on the ShowMyLibraryItemsViewModel resolved
 * from SimpleIoc. Refresh goes through that same view model instance.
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
using GalaSoft.MvvmLight.Views;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Command;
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
        /// Logger for this type, used when a background download fails.
        /// </summary>
        private static readonly ILog logger = AddInLogging.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
      
        public ShowMyLibraryItemsView()
        {
            // Perform binding
            this.InitializeComponent();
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
				// The first DataGridRow ancestor is the row to toggle. Without one, the walk
				// climbs until GetParent yields null and nothing happens.
				if (child is DataGridRow)
				{
					DataGridRow row = (DataGridRow)child;
					
                    // Show or hide the details template section
					row.DetailsVisibility = row.DetailsVisibility == Visibility.Visible
											? Visibility.Collapsed : Visibility.Visible;

                    // '-' means the details are now open and '+' means they are closed, so the
                    // button always shows what its next click will do.
                    if (row.DetailsVisibility == Visibility.Visible)
                        btn.Content = "-";
                    else
                        btn.Content = "+";

                    // Found it, stop looking
                    break;
				}
		
                // Moves one level up the visual tree. A parent that is not a Visual becomes null
                // and stops the loop.
                child = VisualTreeHelper.GetParent(child) as Visual;
			}
        }

        private void Button_Download(object sender, RoutedEventArgs e)
        {
            var btn = (Button)e.Source; //sender;
        
            // The cell button inherits the row's LibraryResponse as its DataContext; any other
            // DataContext makes this cast throw.
            var libraryResponse = ((LibraryResponse)btn.DataContext);
            // Get request id
            var requestId = libraryResponse.id;
            
            var requestName = libraryResponse.name;

            // Null unless requestOptions holds compression=0 or compression=1. Null leads to
            // filter index 3 and no extension rewrite.
            var compression = getCompressionType(libraryResponse.requestOptions);

            var filterIndex = getDownloadItemExtensionFilterIndex(compression);

            var saveFileDialog = new Microsoft.Win32.SaveFileDialog();

            // Filter positions are 1-based: zip is 1, tar is 2 and All Files is 3, as
            // getDownloadItemExtensionFilterIndex expects.
            saveFileDialog.Filter = "Zip Archive (.zip)|*.zip|TAR Archive (*.tar)|*.tar|All Files (*.*)|*.*";

            // If archive type has been chosen, append the extension
            if (compression != null)
            {
                // Example: 'Order7' with compression 'tar' suggests 'Order7.tar'.
                saveFileDialog.FileName = replaceFilenameExtension(requestName, compression);
            }
            // Else if the archive type has not been chosen, and the order has one image AND a text file
            // Set the Filename to the image id.
            // When I see this structure I will assume the request is for a single image, with a requested text file
            else if (libraryResponse.requestItems != null && libraryResponse.requestItems.Count == 1 
                && libraryResponse.requestItems[0].LibraryRequestItem != null && libraryResponse.requestItems[0].LibraryRequestItem.Count == 1)
            {
                // With no compression and one request item holding one library item, that item's
                // name is offered instead of the order name.
                saveFileDialog.FileName = libraryResponse.requestItems[0].LibraryRequestItem[0].name;
            }
            // Else the request must be a single product, no text file
            else
            {
                saveFileDialog.FileName = requestName;
            }

            saveFileDialog.FilterIndex = filterIndex;
            
            var result = saveFileDialog.ShowDialog();
            // Only a true result from the nullable bool means Save was pressed; false or null
            // leaves everything unchanged.
            if (result != null && (bool)result)
            {
                var filePath = saveFileDialog.FileName;
                IDownloadProgress progress = new DownloadProgressService();
                // Starts downloadFile on the thread pool and does not wait for it. A null itemId
                // requests the entire order.
                var task = Task<string>.Factory.StartNew(() => { return this.downloadFile(filePath, requestId, progress, null); });
            }
        }

        /// <summary>
        /// Does the work for both download buttons off the UI thread; itemId null means the whole
        /// order, otherwise a single item. Any exception is logged and passed to HandleICError
        /// instead of rethrown, and filePath is returned in every case.
        /// </summary>
        private string downloadFile(string filePath, int requestId, IDownloadProgress progress, int? itemId)
        {
            try
            {
                // The container hands back the one shared view model instance, the same one
                // Refresh uses.
                var myLibraryViewModel = SimpleIoc.Default.GetInstance<ShowMyLibraryItemsViewModel>();
                myLibraryViewModel.DownloadLibraryItem(requestId, filePath, progress, itemId);
            }
            catch (Exception ex)
            {
                logger.Error("Error during library item download.", ex);
                AddInEnvironment.HandleICError("Error during download:", ex);
                // The progress object is closed on this window's dispatcher because this catch
                // block runs on a background thread.
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    progress.Close();
                }));
            }
            return filePath;
        }

        /// <summary>
        /// Appends '.' and extension when the name has no '.' or when its last segment differs,
        /// compared case-sensitively. Examples: 'tile' with 'zip' gives 'tile.zip', 'tile.zip' with
        /// 'zip' is returned unchanged, and 'tile.tar' with 'zip' gives 'tile.tar.zip'.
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
            // Scans the ';'-separated key=value pairs; the key is lowercased and the value must be
            // exactly '0' (tar) or '1' (zip). Example: 'foo=bar;COMPRESSION=0' returns 'tar'. An
            // entry with another value does not stop the scan, and no match returns null.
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
        /// Gives the segment after the final '.', or '' when the name has none. Examples: 'x.y.txt'
        /// gives 'txt', 'scene' gives '', and 'scene.' gives ''.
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
            // Null means no known compression was found, so All Files (index 3) is chosen.
            if (extension == null)
                return 3;

            // Default to all filters
            int index = 1;
            // ToLower makes 'TAR' and 'tar' both map to index 2.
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
            // Item filter indexes: zip 1, tif 2, txt 3, and anything else, including the empty
            // extension, 4 for All Files. The argument is never null because getFilenameExtension
            // always returns a string.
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
        /// Item download. The DataContext here is a LibraryRequestItem from the nested details
        /// list, and it carries both its own id and its order's id. Example: 'notes.TXT' gives
        /// extension 'TXT' and filter index 3.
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
            
            // Keep this order in step with getDownloadSubItemExtensionFilterIndex.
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

                // itemId restricts the download to this single item of the order.
                var task = Task<string>.Factory.StartNew(() => { return this.downloadFile(filePath, requestId, progress, itemId); });
            }
        }

        /// <summary>
        /// Reloads all library responses through the shared view model.
        /// </summary>
        private void Refresh_Btn_Click(object sender, RoutedEventArgs e)
        {
            ShowMyLibraryItemsViewModel showMyLibraryItemsViewModel = SimpleIoc.Default.GetInstance<ShowMyLibraryItemsViewModel>();
            showMyLibraryItemsViewModel.UpdateAllLibraryResponse();
        }
    }
}
