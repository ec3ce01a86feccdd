using WeltaTo.ImageConnect.Models;
using ESRI.ArcGIS.Geometry;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace WeltaTo.ImageConnect.Services
{
    /// <summary>
    /// Interface describing a service capable of performing a OGC WFS connection and query of images
    /// </summary>
    public interface IOGCWFSService : IConnectableService
    {
        /// <summary>
        /// Asynchronously fetches catalog items from the service endpoint.
        /// </summary>
        /// <param name="featureProfile">WFS catalog feature type's qualified name (ex. imageexplorer:catalog).</param>
        /// <param name="showRasterReturned">Whether to indicate if raster is returned).</param>
        /// <param name="maxFeatures">the maximum number of catalog items to retrieve</param>
        /// <param name="bbox">The bounding box with which to limit results.</param>
        /// <param name="width">The maximum number of images in the horizontal direction within the query results.</param>
        /// <param name="height">The maximum number of images in the vertical direction within the query results.</param>
        /// <param name="mosaicIdentifier">The unique identifier of the mosaic to pull catalog items from.</param>
        /// <param name="cuttobbox">Whether to indicate if cut to bbox (incl. grid fills) will be applied)</param>
        /// <param name="token">A cancellation token which can be called to cancel a query in progress.</param>
        /// <returns>A task which when awaited on returns a list of catalog items.</returns>
        Task<IEnumerable<CatalogFeature>> FetchCatalogItemsAsync(string featureProfile, bool? showRasterReturned, int? maxFeatures, IEnvelope bbox, int? width, int? height, Guid? mosaicIdentifier, bool? cuttobbox, CancellationToken token);

        /// <summary>
        /// Asynchronously fetches RPM features (aka RPM polygon) from the service endpoint.
        /// </summary>
        /// <param name="featureProfile">WFS RPM feature type's qualified name (ex. imageexplorer:rpmfeatures).</param>
        /// <param name="maxFeatures">The maximum number of RPM polygon to retrieve.</param>
        /// <param name="bbox">The bounding box with which to limit results.</param>
        /// <param name="width">The maximum number of images in the horizontal direction within the query results.</param>
        /// <param name="height">The maximum number of images in the vertical direction within the query results.</param>
        /// <param name="cuttobbox">Whether to indicate if cut to bbox (incl. grid fills) will be applied).</param>
        /// <param name="token">A cancellation token which can be called to cancel a query in progress.</param>
        /// <returns>A task which when awaited on returns a list of catalog items.</returns>
        Task<IEnumerable<RPMFeature>> FetchRPMPolygonsAsync(string featureProfile, int? maxFeatures, IEnvelope bbox, int? width, int? height, bool? cuttobbox, CancellationToken token);
    }
}
