using WeltaTo.ImageConnect.Layers;
using WeltaTo.OGCUtility;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace WeltaTo.ImageConnect.Services
{
    public interface IGeoServerService
    {
        /// <summary>
        /// WFS Service containing WFS Layer objects for our features, InclusionAreas, and Footprints
        /// </summary>
        WfsService WfsGeoServerService { get; set; }

        /// <summary>
        /// WFS Layer for the InclusionAreas
        /// </summary>
        WfsLayer InclusionAreaWfsLayer { get; set; }

        /// <summary>
        /// ArcGIS Layer for the InclussionAreas
        /// </summary>
        ArcGisWfsLayer InclusionAreaArcLayer { get; set; }

        /// <summary>
        /// Connects to the WFS service and loads the InclusionAreas layer.
        /// <para>Assigns the Layer object to the <see cref="InclusionAreaWfsLayer"/> property.</para>
        /// </summary>
        /// <param name="url">Url of the wfs service.</param>
        /// <param name="featureTypeNamespace">Feature type namespace of the InclusionAreas feature type.</param>
        /// <param name="featureTypeName">Feature type name of the InclusionAreas feature type.</param>
        /// <param name="connectId">Id of the saved connection that is being connected to.</param>
        /// <param name="credential">NetworkCredential of the saved connection.</param>
        /// <param name="token">Cancellation token for the await on the wfs service connect.</param>
        /// <exception cref="ServiceUriSchemeProhibitedException">Connection url is not using https</exception>
        /// <returns>Awaitable task.</returns>
        Task LoadInclusionAreaLayer(string url, string featureTypeNamespace, string featureTypeName, string connectId, NetworkCredential credential, CancellationToken token);

        /// <summary>
        /// Executes a geoserver transaction on the featuretype specified in the xelements with the information provided.
        /// </summary>
        /// <param name="transactions">A collection of XElements defining transactions, must provide featuretype in transaction</param>
        /// <param name="token">Cancellation token for the await on the wfs service execution.</param>
        /// <returns>The output of the execution of the transactions</returns>
        Task<object> ExecuteTransaction(IEnumerable<XElement> transactions, CancellationToken token);
    }
}
