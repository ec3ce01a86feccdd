using System.Net;
using System.Threading.Tasks;

namespace WeltaTo.ImageConnect.Services
{
    /// <summary>
    /// Service with the ability to connect to a server.
    /// </summary>
    public interface IConnectableService
    {
        /// <summary>
        /// Default spatial reference id when it isn't provided in the connection.
        /// </summary>
        int SRIDdefault { get; }

        /// <summary>
        /// Connects to the specified service endpoint with the specified username and password.
        /// </summary>
        /// <param name="serviceEndpoint">The service endpoint.</param>
        /// <param name="connectId">The connect id.</param>
        /// <param name="credential">The username and password to use to connect.</param>
        /// <returns>A Task that can be awaited for the connection to be successful.</returns>
        Task ConnectAsync(string serviceEndpoint, string connectId, NetworkCredential credential);
    }
}
