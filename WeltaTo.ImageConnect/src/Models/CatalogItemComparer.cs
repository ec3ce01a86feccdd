/*
 * Treats two CatalogFeature objects as equal when their FeatureId strings match ordinally,
 * ignoring every other property. The hash code also comes from FeatureId, so equal items hash
 * alike, as Distinct and hash sets require. A null FeatureId on both sides counts as equal in
 * Equals.
 */
namespace WeltaTo.ImageConnect.Models
{
    using System.Collections.Generic;

    /// <summary>
    /// Comparator for CatalogItems . This is needed for LINQ Functions distinct.
    /// </summary>
    internal class CatalogItemComparer : IEqualityComparer<CatalogFeature>
    {
        #region IEqualityComparer<CatalogItem> Members

        /// <summary>
        /// Compares CatalogItem object for equality.
        /// </summary>
        /// <param name="x">
        /// First CatalogItem.
        /// </param>
        /// <param name="y">
        /// Second CatalogItem.
        /// </param>
        /// <returns>
        /// Indication of CatalogItem equality. - true if equal else false.
        /// </returns>
        public bool Equals(CatalogFeature x, CatalogFeature y)
        {
            // in this only case Id's are used to determine distinctiveness.  By IMPS rules we can not have identical ids with different metadata. So using an id compare is sufficient.
            return x.FeatureId == y.FeatureId;
        }

        /// <summary>
        /// The get hash code.
        /// </summary>
        /// <param name="obj">
        /// The obj.
        /// </param>
        /// <returns>
        /// The <see cref="int"/>.
        /// </returns>
        public int GetHashCode(CatalogFeature obj)
        {
            // A null FeatureId makes this throw NullReferenceException.
            return obj.FeatureId.GetHashCode();
        }

        #endregion
    }
}
