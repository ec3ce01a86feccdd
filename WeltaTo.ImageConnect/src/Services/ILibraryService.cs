/*
 * Asynchronous library request operations: add, delete, query the status of one or all requests,
 * and download a result to a file with progress.
 */
using WeltaTo.ImageConnect.Models;
using System.Threading.Tasks;

namespace WeltaTo.ImageConnect.Services
{
    public interface ILibraryService
    {
        Task<LibraryResponseRoot> AddToLibraryAsync(LibraryRequest request);

        Task<LibraryResponseRoot> DeleteFromLibraryAsync(int requestId);

        Task<LibraryResponseRoot> GetLibraryRequestStatusAsync(int requestId);

        Task<AllLibraryResponseRoot> GetStatusAllLibraryRequestsAsync();

        /// <summary>
        /// requestItemId may be omitted, leaving it null.
        /// </summary>
        Task DownloadLibraryItemAsync(int requestId, string filePath, IDownloadProgress progress, int? requestItemId = null);
    }
}
