using System;
using System.ComponentModel;
using System.Reflection;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;

namespace WeltaTo.ImageConnect
{
    public static class Extensions
    {
        // WGS 84 ellipsoid.
        private const double SemiMajorAxisMeters = 6378137;
        private const double Flattening = 1 / 298.257223563;

        /// <summary>
        /// Returns a copy of the geometry projected to the spatial reference of the EPSG code; the geometry itself is left unchanged.
        /// </summary>
        public static IGeometry Project(this IGeometry geometry, int srid)
        {
            var projected = (IGeometry)((IClone)geometry).Clone();
            projected.Project(ArcGisUtility.Utility.CreateSpatialReferenceBySRID(srid));
            return projected;
        }

        public static bool Intersects(this IPolygon polygon, IPolygon other)
        {
            return !((IRelationalOperator)polygon).Disjoint(other);
        }

        /// <summary>
        /// Area in km² of a latitude/longitude envelope (decimal degrees, WGS 84) as an equal-area (Albers) projection keeps it:
        /// the area of the ellipsoid between its meridians and parallels.
        /// </summary>
        public static double CalculateAlbersPolyAreaSqKM(this IEnvelope envelope)
        {
            double e2 = Flattening * (2 - Flattening);
            double e = Math.Sqrt(e2);
            // q(phi) of the authalic latitude: the area from the equator to phi over one radian of longitude is a² q / 2.
            Func<double, double> q = latitude =>
            {
                double sinPhi = Math.Sin(latitude * Math.PI / 180);
                return (1 - e2) * (sinPhi / (1 - e2 * sinPhi * sinPhi) - Math.Log((1 - e * sinPhi) / (1 + e * sinPhi)) / (2 * e));
            };
            double deltaLongitude = Math.Abs(envelope.XMax - envelope.XMin) * Math.PI / 180;
            double areaSqM = SemiMajorAxisMeters * SemiMajorAxisMeters * deltaLongitude * Math.Abs(q(envelope.YMax) - q(envelope.YMin)) / 2;
            return areaSqM / 1e6;
        }

        /// <summary>Text of the enum value's DescriptionAttribute, or its name when it has none.</summary>
        public static string GetDescription(this Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            var attribute = field == null ? null : (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return attribute != null ? attribute.Description : value.ToString();
        }

        /// <summary>The member of T whose DescriptionAttribute text is the string.</summary>
        public static T GetEnumValueFromDescription<T>(this string description) where T : struct
        {
            foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                var attribute = (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
                if (attribute != null && attribute.Description == description)
                {
                    return (T)field.GetValue(null);
                }
            }
            throw new ArgumentException("No " + typeof(T).Name + " value has the description '" + description + "'.", "description");
        }
    }
}
