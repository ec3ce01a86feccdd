/*
 * Models one catalog record read from a WFS response, with one settable property per attribute
 * plus the computed IsColor and Headline. ParseWfsResult finds the FinishedFeature elements in a
 * fixed XML namespace. It then hands each element to a generic WFS reader that returns a filled
 * CatalogFeature. CatalogItemLayer turns every public instance property except IsColor and
 * Headline into a layer field, so adding a property here adds a field there. FieldNameMapping
 * pairs long property names with short aliases.
 */
namespace WeltaTo.ImageConnect.Models
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    #region NameSpaces

    using System.Xml.Linq;
    using WeltaTo.ArcGisUtility;
    using WeltaTo.OGCUtility;

    using ESRI.ArcGIS.Geometry;

    #endregion NameSpaces

    /// <summary>
    /// CatalogItem is the model that represents the WFS Catalog Items.
    /// </summary>
    public class CatalogFeature
    {
        /// <summary>
        /// Cached after the first access of FieldNameMapping; the getter never rebuilds it.
        /// </summary>
        private static Dictionary<string, string> fieldNameMapping;

        public static Dictionary<string, string> FieldNameMapping
        {
            get
            {
                // The null check builds the table lazily, and every later get returns the same
                // instance, so a change made by one caller is seen by all.
                if (fieldNameMapping == null)
                {
                    // Keys are matched case-insensitively, so "acquisitiondate" finds "AcqDate".
                    // No alias is longer than ten characters. Only the listed properties have an
                    // alias.
                    fieldNameMapping = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase)
                    {
                        {"AcquisitionDate", "AcqDate"},
                        {"AcquisitionType", "AcqType"},
                        {"AntennaLookDirection", "AntLookDir"},
                        {"CE90Accuracy", "CE90Acc"},
                        {"ColorBandOrder", "ColBandOrd"},
                        {"CompanyName", "Company"},
                        {"CrsFromPixels", "CrsFromPix"},
                        {"EarliestAcquisitionDate", "EarAcqDate"},
                        {"FactoryOrderNumber", "FactOrdNum"},
                        {"FormattedDate", "FormatDate"},
                        {"GroundSampleDistance", "GSD"},
                        {"GroundSampleDistanceUnit", "GSDUnit"},
                        {"IncidenceAngleVariation", "IncAngVar"},
                        {"IsMultipleWKB", "IsMultWKB"},
                        {"LatestAcquisitionDate", "LatAcqDate"},
                        {"LegacyDescription", "LegacyDesc"},
                        {"LicenseType", "LicType"},
                        {"MaximumIncidenceAngle", "MaxIncAng"},
                        {"MinimumIncidenceAngle", "MinIncAng"},
                        {"OffNadirAngle", "OffNadirAn"},
                        {"OrbitDirection", "OrbitDir"},
                        {"OutputMosaic", "OutMosaic"},
                        {"PixelsIngested", "PixIngest"},
                        {"PolarisationChannel", "PolarChan"},
                        {"PolarisationMode", "PolarMode"},
                        {"PreciseGeometry", "PrecGeom"},
                        {"ProductType", "ProdType"},
                        {"RMSEAccuracy", "RMSEAcc"},
                        {"SpatialAccuracy", "SpatialAcc"},
                        {"SunElevation", "SunElev"},
                        {"VendorReference", "VendorRef"},
                    };
                }

                return fieldNameMapping;
            }
        }

        /// <summary>
        /// Initializes a new instance of the CatalogInfo class.
        /// </summary>
        public CatalogFeature()
        {
            // These doubles start as NaN, so an unset value can be told apart from a real 0. The
            // other doubles, such as NIIRS and GroundSampleDistance, start at 0 and cannot.
            CloudCover = double.NaN;
            OffNadirAngle = double.NaN;
            SunElevation = double.NaN;
            SunAzimuth = double.NaN;
            MinimumIncidenceAngle = double.NaN;
            MaximumIncidenceAngle = double.NaN;
            IncidenceAngleVariation = double.NaN;
        }

        /// <summary>
        /// Fixed text values exposed as public constants; nothing in this class compares against
        /// them.
        /// </summary>
        public const string MosaicProduct = "Mosaic Product";
        public const string Dem = "DEM";

        /// <summary>
        /// Gets or sets Geometry.
        /// </summary>
        public IPolygon Geometry { get; set; }

        /// <summary>
        /// Gets or sets catalog id.
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// Gets or sets the FeatureId.
        /// </summary>
        public string FeatureId { get; set; }

        /// <summary>
        /// Gets or sets AcquisitionDate.
        /// </summary>
        public DateTime AcquisitionDate { get; set; }

        /// <summary>
        /// Gets or sets SensorType.
        /// </summary>
        public string SensorType { get; set; }

        /// <summary>
        /// Gets or sets Source.
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// Gets or sets SourceUnit.
        /// </summary>
        public string SourceUnit { get; set; }

        /// <summary>
        /// Gets or sets ProductType.
        /// </summary>
        public string ProductType { get; set; }

        /// <summary>
        /// Gets or sets CE90Accuracy.
        /// </summary>
        public string CE90Accuracy { get; set; }

        /// <summary>
        /// Gets or sets RMSEAccuracy.
        /// </summary>
        public string RMSEAccuracy { get; set; }

        /// <summary>
        /// Gets or sets CloudCover.
        /// </summary>
        public double CloudCover { get; set; }

        /// <summary>
        /// Gets or sets NIIRS.
        /// </summary>
        public double NIIRS { get; set; }

        /// <summary>
        /// Gets or sets OffNadirAngle.
        /// </summary>
        public double OffNadirAngle { get; set; }

        /// <summary>
        /// Gets or sets SunElevation.
        /// </summary>
        public double SunElevation { get; set; }

        /// <summary>
        /// Gets or sets SunAzimuth.
        /// </summary>
        public double SunAzimuth { get; set; }

        /// <summary>
        /// Gets or sets GroundSampleDistance.
        /// </summary>
        public double GroundSampleDistance { get; set; }

        /// <summary>
        /// Gets or sets GroundSampleDistanceUnit.
        /// </summary>
        public string GroundSampleDistanceUnit { get; set; }

        /// <summary>
        /// Gets or sets DataLayer.
        /// </summary>
        public string DataLayer { get; set; }

        /// <summary>
        /// Gets or sets LegacyDescription.
        /// </summary>
        public string LegacyDescription { get; set; }

        /// <summary>
        /// Gets or sets OutputMosaic.
        /// </summary>
        public string OutputMosaic { get; set; }

        /// <summary>
        /// Gets or sets ColorBandOrder.
        /// </summary>
        public string ColorBandOrder { get; set; }

        /// <summary>
        /// Gets or sets AssetName.
        /// </summary>
        public string AssetName { get; set; }

        /// <summary>
        /// Gets or sets AssetType.
        /// </summary>
        public string AssetType { get; set; }

        /// <summary>
        /// Gets or sets LegacyId.
        /// </summary>
        public string LegacyId { get; set; }

        /// <summary>
        /// Gets or sets FactoryOrderNumber.
        /// </summary>
        public string FactoryOrderNumber { get; set; }

        /// <summary>
        /// Gets or sets PerPixelX.
        /// </summary>
        public double PerPixelX { get; set; }

        /// <summary>
        /// Gets or sets PerPixelY.
        /// </summary>
        public double PerPixelY { get; set; }

        /// <summary>
        /// Gets or sets CrsFromPixels.
        /// </summary>
        public string CrsFromPixels { get; set; }

        /// <summary>
        /// Gets or sets Url.
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// Gets or sets AgeDays.
        /// </summary>
        public int AgeDays { get; set; }

        /// <summary>
        /// Gets or sets FormattedDate.
        /// </summary>
        public DateTime FormattedDate { get; set; }

        /// <summary>
        /// Gets or sets IngestDate.
        /// </summary>
        public DateTime IngestDate { get; set; }

        /// <summary>
        /// Gets or sets SpatialAccuracy.
        /// </summary>
        public string SpatialAccuracy { get; set; }

        /// <summary>
        /// Gets or sets EarliestAcquisitionDate.
        /// </summary>
        public DateTime EarliestAcquisitionDate { get; set; }

        /// <summary>
        /// Gets or sets LatestAcquisitionDate.
        /// </summary>
        public DateTime LatestAcquisitionDate { get; set; }

        /// <summary>
        /// Gets or sets PixelsIngested.
        /// </summary>
        public bool PixelsIngested { get; set; }

        /// <summary>
        /// Gets or sets PreciseGeometry.
        /// </summary>
        public bool PreciseGeometry { get; set; }

        /// <summary>
        /// Gets or sets VendorName.
        /// </summary>
        public string VendorName { get; set; }

        /// <summary>
        /// Gets or sets VendorReference.
        /// </summary>
        public string VendorReference { get; set; }

        /// <summary>
        /// Gets or sets CompanyName.
        /// </summary>
        public string CompanyName { get; set; }

        /// <summary>
        /// Gets or sets AcquisitionType.
        /// </summary>
        public string AcquisitionType { get; set; }

        /// <summary>
        /// Gets or sets OrbitDirection.
        /// </summary>
        public string OrbitDirection { get; set; }

        /// <summary>
        /// Gets or sets LicenseType.
        /// </summary>
        public string LicenseType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether IsBrowse.
        /// </summary>
        public bool IsBrowse { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether IsMirrored.
        /// </summary>
        public bool IsMirrored { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether IsMultipleWKB.
        /// </summary>
        public bool IsMultipleWKB { get; set; }

        /// <summary>
        /// Gets or sets Copyright.
        /// </summary>
        public string Copyright { get; set; }

        /// <summary>
        /// Gets or sets BeamMode.
        /// </summary>
        public string BeamMode { get; set; }

        /// <summary>
        /// Gets or sets PolarisationMode.
        /// </summary>
        public string PolarisationMode { get; set; }

        /// <summary>
        /// Gets or sets PolarisationChannel.
        /// </summary>
        public string PolarisationChannel { get; set; }

        /// <summary>
        /// Gets or sets AntennaLookDirection.
        /// </summary>
        public string AntennaLookDirection { get; set; }

        /// <summary>
        /// Gets or sets MinimumIncidenceAngle.
        /// </summary>
        public double MinimumIncidenceAngle { get; set; }

        /// <summary>
        /// Gets or sets MaximumIncidenceAngle.
        /// </summary>
        public double MaximumIncidenceAngle { get; set; }

        /// <summary>
        /// Gets or sets IncidenceAngleVariation.
        /// </summary>
        public double IncidenceAngleVariation { get; set; }

        /// <summary>
        /// Gets a value indicating whether IsColor.
        /// </summary>
        public bool IsColor
        {
            get
            {
                // The match is case-sensitive, so "Color" inside "Pan Color" gives true but
                // "color" gives false. A null ProductType gives false.
                return this.ProductType == null ? false : this.ProductType.Contains("Color");
            }
        }

        /// <summary>
        /// Gets Headline.
        /// </summary>
        public string Headline
        {
            get
            {
                // String.Format renders a null Source or SourceUnit as an empty segment. For
                // example, Source "S1" and SourceUnit "U2" give the formatted date followed by " -
                // S1 - U2".
                return string.Format(
                    "{0} - {1} - {2}",
                    this.AcquisitionDate.ToString(AddInEnvironment.ISO_8601_DateUTC_Format),
                    this.Source,
                    this.SourceUnit);
            }
        }

        /// <summary>
        /// The parse wfs result.
        /// </summary>
        /// <param name="doc">
        /// The doc.
        /// </param>
        /// <returns>
        /// The <see cref="IEnumerable{CatalogItem}"/>.
        /// </returns>
        public static IEnumerable<CatalogFeature> ParseWfsResult(XDocument doc)
        {
            // Only FinishedFeature elements in this exact namespace are read; same-named elements
            // in any other namespace are ignored.
            XNamespace dg = XNamespace.Get("http://www.weltato.com");
            var featureReader = new WfsFeatureClass<CatalogFeature>();

            // Descendants finds matching elements at any depth, in document order.
            foreach (var feature in doc.Descendants(dg + "FinishedFeature"))
            {
                // As an iterator, this parses only while the caller enumerates. Each new
                // enumeration reparses the document and creates new objects, and one reader
                // instance serves every feature in a pass.
                yield return featureReader.ReadWFSFeature(feature);
            }
        }
    }
}
