/*
 * Bindable state for a download progress window. Setting the filename, the byte count or the
 * completion flag raises PropertyChanged through MvvmLight's ViewModelBase, but only when the
 * value actually changes. WasCancelled is a plain auto-property and raises no notification.
 */
using GalaSoft.MvvmLight;

namespace WeltaTo.ImageConnect.ViewModel
{
    /// <summary>
    /// View model for the download progress
    /// </summary>
    public class DownloadProgressViewModel : ViewModelBase
    {
        private string downloadFilename;
        private long totalBytesRead;
        private bool done;

        public string DownloadFilename
        {
            get { return downloadFilename; }
            set
            {
                // Equal values are skipped, so reassigning the same name sends no notification to
                // bound views.
                if (value != downloadFilename)
                {
                    downloadFilename = value;
                    RaisePropertyChanged("DownloadFilename");
                }
            }
        }

        public long TotalBytesRead
        {
            get { return totalBytesRead; }
            set
            {
                if (value != totalBytesRead)
                {
                    totalBytesRead = value;
                    RaisePropertyChanged("TotalBytesRead");
                    // TotalBytesReadFriendly has no setter and no backing field of its own, so it
                    // is announced here alongside TotalBytesRead; this makes bound views re-read
                    // the formatted text whenever the count changes.
                    RaisePropertyChanged("TotalBytesReadFriendly");
                }
            }
        }

        public string TotalBytesReadFriendly
        {
            get { return Utility.ByteSizeAsFriendlyString(this.TotalBytesRead); }
        }

        public bool Done
        {
            get { return done; }
            set
            {
                if (value != done)
                {
                    done = value;
                    RaisePropertyChanged("Done");
                }
            }
        }

        public bool WasCancelled { get; set; }
    }
}
