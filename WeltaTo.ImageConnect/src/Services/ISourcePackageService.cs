/*
 * Contract for asynchronously fetching a mosaic project's source package version with a saved
 * connection's credentials, cancellable by token.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace WeltaTo.ImageConnect.Services
{
    public interface ISourcePackageService
    {
        Task<SourcePackageVersion> FetchSourcePackageVersion(string connectId, Guid mosaicProjectId, NetworkCredential credential, CancellationToken token);
    }
}
