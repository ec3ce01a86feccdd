/*
 * Stands in for a WFS catalog and RPM service by returning fixed, in-memory feature lists instead
 * of sending any request. Each async method builds its result first, puts it into an
 * already-completed task and returns that task, so awaiting callers never wait. All arguments,
 * including endpoint, credentials, extent, limits and cancellation token, are ignored. The class
 * keeps no fields, so there is no shared state and no required order of calls; each fetch builds a
 * new list of six records.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using WeltaTo.ImageConnect.Models;
using System.Net;
using ESRI.ArcGIS.Geometry;
using log4net;

namespace WeltaTo.ImageConnect.Services
{
    /// <summary>
    /// DesignTimeWFSService is a design-time implementation of IOGCWFSService
    /// that returns dummy data instead of querying a service.
    /// </summary>
    public class DesignTimeWFSService : IOGCWFSService, IConnectableService
    {
        #region IConnectableService

        /// <summary>
        /// Completes at once with a null result and stores nothing, so the fetch methods behave the
        /// same whether or not this was called.
        /// </summary>
        public Task ConnectAsync(string serviceEndpoint, string connectId, NetworkCredential credential)
        {
            // A TaskCompletionSource whose result is set before the task is handed back gives a
            // finished task, so an await on it continues synchronously.
            var tcs = new TaskCompletionSource<object>();
            tcs.SetResult(null);
            return tcs.Task;
        }
        #endregion

        #region CatalogSearch

        /// <summary>
        /// Gets the catalog items.
        /// </summary>
        /// <param name="featureProfile">The feature profile.</param>
        /// <param name="showRasterReturned">if set to <c>true</c> [show raster returned].</param>
        /// <param name="maxFeatures">The max features.</param>
        /// <param name="bbox">The extent.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="mosaicIdentifier">The mosaic identifier.</param>
        /// <param name="cuttobbox">Whether to cut to the extent.</param>
        /// <param name="token">The token.</param>
        /// <returns> IEnumerable<CatalogFeature> </returns>
        public Task<IEnumerable<CatalogFeature>> FetchCatalogItemsAsync(string featureProfile, bool? showRasterReturned, int? maxFeatures, IEnvelope bbox, int? width, int? height, Guid? mosaicIdentifier, bool? cuttobbox, CancellationToken token)
        {
            // The filters are never read: the same six records come back for any profile, extent
            // or maxFeatures, and a cancelled token has no effect because the task is already
            // complete.
            var tcs = new TaskCompletionSource<IEnumerable<CatalogFeature>>();
            tcs.SetResult(GetDummyExpandoObjects());
            return tcs.Task;
        }

        /// <summary>
        /// Reuses one dynamic variable for all six records, but assigns a new ExpandoObject before
        /// each batch of properties, so every list entry is a separate object and later assignments
        /// do not overwrite earlier entries.
        /// </summary>
        private IEnumerable<CatalogFeature> GetDummyExpandoObjects()
        {
            IList<CatalogFeature> expandoObjects = new List<CatalogFeature>();
            dynamic expando;
            expando = new ExpandoObject();
            // The next five records all share one FeatureId, so code that groups or deduplicates
            // by FeatureId will collapse them.
            expando.FeatureId = "D30B9869-660C-49EF-AA76-42CEEF3E79DB";
            // Parsing with the invariant culture reads month/day/year, so "09/02/2013" is 2
            // September 2013 on any machine, not 9 February.
            expando.AcquisitionDate = DateTime.Parse("09/02/2013", CultureInfo.InvariantCulture);
            expando.Source = "WV01";
            expando.SourceUnit = "Strip";
            expando.ProductType = "Panchromatic";
            expandoObjects.Add(expando);
            expando = new ExpandoObject();
            expando.FeatureId = "7236E00D-0979-4E7E-8E7B-9ABCAAE9B363";
            expando.AcquisitionDate = DateTime.Parse("01/28/2012", CultureInfo.InvariantCulture);
            expando.Source = "WV01";
            expando.SourceUnit = "Strip";
            expando.ProductType = "Pan Sharpened Natural Color";
            expandoObjects.Add(expando);
            expando = new ExpandoObject();
            expando.FeatureId = "7236E00D-0979-4E7E-8E7B-9ABCAAE9B363";
            expando.AcquisitionDate = DateTime.Parse("08/22/2012", CultureInfo.InvariantCulture);
            expando.Source = "WV01";
            expando.SourceUnit = "Mosaic Product";
            expando.ProductType = "Pan Sharpened Natural Color";
            expandoObjects.Add(expando);
            expando = new ExpandoObject();
            expando.FeatureId = "7236E00D-0979-4E7E-8E7B-9ABCAAE9B363";
            expando.AcquisitionDate = DateTime.Parse("06/18/2013", CultureInfo.InvariantCulture);
            expando.Source = "WV01";
            expando.SourceUnit = "Mosaic Product";
            expando.ProductType = "Panchromatic";
            expandoObjects.Add(expando);
            expando = new ExpandoObject();
            expando.FeatureId = "7236E00D-0979-4E7E-8E7B-9ABCAAE9B363";
            expando.AcquisitionDate = DateTime.Parse("11/11/2011", CultureInfo.InvariantCulture);
            expando.Source = "WV02";
            expando.SourceUnit = "Mosaic Product";
            expando.ProductType = "Pan Sharpened Natural Color";
            expandoObjects.Add(expando);
            expando = new ExpandoObject();
            expando.FeatureId = "7236E00D-0979-4E7E-8E7B-9ABCAAE9B363";
            expando.AcquisitionDate = DateTime.Parse("07/10/2011", CultureInfo.InvariantCulture);
            expando.Source = "WV02";
            expando.SourceUnit = "Strip";
            expando.ProductType = "Panchromatic";
            expandoObjects.Add(expando);
            return expandoObjects;
        }

        #endregion

        #region Fetch RPM

        /// <summary>
        /// Follows the same completed-task pattern as the catalog fetch and likewise ignores every
        /// argument.
        /// </summary>
        public Task<IEnumerable<RPMFeature>> FetchRPMPolygonsAsync(string featureProfile, int? maxFeatures, IEnvelope bbox, int? width, int? height, bool? cuttobbox, CancellationToken token)
        {
            var tcs = new TaskCompletionSource<IEnumerable<RPMFeature>>();
            tcs.SetResult(GetDummyRpmExpandoObjects());
            return tcs.Task;
        }

        /// <summary>
        /// Builds six records whose dates match, in the same order, the acquisition dates of the
        /// catalog records.
        /// </summary>
        private IEnumerable<RPMFeature> GetDummyRpmExpandoObjects()
        {
            IList<RPMFeature> expandoObjects = new List<RPMFeature>();
            dynamic expando;
            expando = new ExpandoObject();
            // No culture is passed here, so the current culture parses the string; the
            // year-month-day layout is the form that keeps this stable across typical locales.
            expando.ChangeDate = DateTime.Parse("2013-09-02");
            expando.Type = "WV01";
            // Despite the name, this holds the full date as a yyyymmdd integer: 2013-09-02 becomes
            // 20130902, which sorts in the same order as ChangeDate.
            expando.Year_Month = 20130902;
            expando.Year = 2013;
            expando.VegChange = 0;
            expando.AreaSqM = 745.16;
            expandoObjects.Add(expando);
            expando = new ExpandoObject();
            expando.ChangeDate = DateTime.Parse("2012-01-28");
            expando.Type = "WV01";
            expando.Year_Month = 20120128;
            expando.Year = 2012;
            expando.VegChange = 0;
            expando.AreaSqM = 1490.32;
            expandoObjects.Add(expando);
            expando = new ExpandoObject();
            expando.ChangeDate = DateTime.Parse("2012-08-22");
            expando.Type = "WV01";
            expando.Year_Month = 20120822;
            expando.Year = 2012;
            expando.VegChange = 0;
            expando.AreaSqM = 746.15;
            expandoObjects.Add(expando);
            expando = new ExpandoObject();
            expando.ChangeDate = DateTime.Parse("2013-06-18");
            expando.Type = "WV01";
            expando.Year_Month = 20130618;
            expando.Year = 2013;
            expando.VegChange = 0;
            expando.AreaSqM = 745.18;
            expandoObjects.Add(expando);
            expando = new ExpandoObject();
            expando.ChangeDate = DateTime.Parse("2011-11-11");
            expando.Type = "WV02";
            expando.Year_Month = 20111111;
            expando.Year = 2011;
            expando.VegChange = 0;
            expando.AreaSqM = 1490.32;
            expandoObjects.Add(expando);
            expando = new ExpandoObject();
            expando.ChangeDate = DateTime.Parse("2011-07-10");
            expando.Type = "WV02";
            expando.Year_Month = 20110710;
            expando.Year = 2011;
            // Only this last record has VegChange set to 1; the other five are 0, giving one
            // changed feature to display.
            expando.VegChange = 1;
            expando.AreaSqM = 1490.32;
            expandoObjects.Add(expando);
            return expandoObjects;
        }
        #endregion

        /// <summary>
        /// Reports the WKID from WGS84Constants as the default spatial reference id for callers of
        /// this service.
        /// </summary>
        public int SRIDdefault
        {
            get { return WGS84Constants.WKID; }
        }

        public string GetFeatureAddress
        {
            // Returns an empty address because this service holds no endpoint to build a request
            // address from.
            get { return string.Empty; }
        }
    }
}
