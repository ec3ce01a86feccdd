/*
 * Requests a WFS capabilities document through OgcWeb and stores it in Capabilities, which stays
 * unset until a GetCapabilitiesTask call completes without throwing.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using WeltaTo.OGCUtility.OGC;
using Microsoft.Runtime.CompilerServices;

namespace WeltaTo.OGCUtility
{
    public class WfsService
    {
        public WfsCapabilities Capabilities { get; private set; }

        public async Task GetCapabilitiesTask(string url, NetworkCredential credential, CancellationToken token)
        {
            var result = await OgcWeb.ExecuteOgcRequest(url, credential, token).ConfigureAwait(false);
            // Any result that is not a WfsCapabilities, null included, throws and leaves
            // Capabilities as it was.
            if (result is WfsCapabilities)
                Capabilities = (WfsCapabilities) result;
            else
                throw new Exception("Result of WFS GetCapabilities was not a Capabilities document");
        }
    }
}
