/*
 * Contract a download reports into: file name, running byte count, completion and cancellation
 * flags, and closing.
 */
using System;
using System.Windows;

namespace WeltaTo.ImageConnect.Services
{
    public interface IDownloadProgress
    {
        string DownloadFilename { get; set; }
        Int64 TotalBytesRead { get; set; }
        bool Done { get; set; }
        bool WasCancelled { get; set; }
        void Close();
        void CancelCompleted();
    }
}
