using WeltaTo.ImageConnect.View;
using WeltaTo.ImageConnect.ViewModel;
using System.Windows.Forms;

namespace WeltaTo.ImageConnect.Services
{
    /// <summary>
    /// Service for displaying and updating the Download progress window
    /// </summary>
    public class DownloadProgressService : IDownloadProgress
    {
        DownloadProgressViewModel viewModel;
        DownloadProgressView view;

        /// <summary>
        /// Instantiate the service and immediately show the window
        /// </summary>
        public DownloadProgressService()
        {
            viewModel = new DownloadProgressViewModel();
            view = new DownloadProgressView(viewModel);
            view.Show();
        }

        /// <summary>
        /// The name and path of the file being downloaded
        /// </summary>
        public string DownloadFilename { get { return viewModel.DownloadFilename; } set { viewModel.DownloadFilename = value; } }

        /// <summary>
        /// The number of bytes downloaded
        /// </summary>
        public long TotalBytesRead { get { return viewModel.TotalBytesRead; } set { viewModel.TotalBytesRead = value; } }

        /// <summary>
        /// Call after the download is complete to set the download window to complete
        /// </summary>
        public bool Done { get { return viewModel.Done; } set { viewModel.Done = value; } }

        /// <summary>
        /// A flag set when a user clicks the cancel button on the download window
        /// </summary>
        public bool WasCancelled { get { return viewModel.WasCancelled; } set { viewModel.WasCancelled = value; } }

        public void Close()
        {
            this.view.Close();
        }

        /// <summary>
        /// Call when the user cancels a download to alert the user that the download is cancelled and the partialy completed file has been deleted.
        /// </summary>
        public void CancelCompleted()
        {
            MessageBox.Show("The download was cancelled and the partially downloaded file deleted.", "Cancel", MessageBoxButtons.OK);
        }
    }
}
