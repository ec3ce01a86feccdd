// Stands in for the imagery service's WMS elevation (/mapservice/wmsaccess): GetMap of WeltaTo:Terrain
// as 256x256 big-endian int16 samples (image/bil) computed by Terrain.ElevationMeters at each pixel
// centre of the requested EPSG:3857 box; a WMS 1.1.1 ServiceException for a bad request.
using System;
using System.Globalization;
using System.Xml.Linq;

namespace ImageryServices
{
    /// <summary>
    /// The terrain the elevation service serves, so that tests can compute the expected samples.
    /// Elevation in metres at (lon, lat) in degrees:
    ///   h = 1500 + 1000 * sin(2*pi*lon/0.5) * cos(2*pi*lat/0.5), rounded half away from zero to a short;
    ///   NoData (-32636) where |lon| > 180.
    /// Tile sample (row, col), row 0 the north edge, is taken at the pixel centre of the box minx,miny,maxx,maxy:
    ///   x = minx + (col + 0.5) * (maxx - minx) / 256,  y = maxy - (row + 0.5) * (maxy - miny) / 256,
    ///   lon = x / 6378137 * 180 / pi,  lat = (2 * atan(exp(y / 6378137)) - pi / 2) * 180 / pi,
    /// which is how the add-in's DemCache.GetValue indexes a tile (Dem[256 * row + col], row from the top).
    /// </summary>
    public static class Terrain
    {
        public const short NoData = -32636;
        public const double EarthRadius = 6378137.0;

        public static short ElevationMeters(double lon, double lat)
        {
            if (Math.Abs(lon) > 180) return NoData;
            return (short)Math.Round(1500 + 1000 * Math.Sin(2 * Math.PI * lon / 0.5) * Math.Cos(2 * Math.PI * lat / 0.5), MidpointRounding.AwayFromZero);
        }

        public static short ElevationAtMercator(double x, double y)
        {
            return ElevationMeters(x / EarthRadius * 180 / Math.PI, (2 * Math.Atan(Math.Exp(y / EarthRadius)) - Math.PI / 2) * 180 / Math.PI);
        }

        /// <summary>256 rows of 256 big-endian int16 samples, north row first.</summary>
        public static byte[] Tile(double minX, double minY, double maxX, double maxY)
        {
            var bytes = new byte[256 * 256 * 2];
            for (int row = 0; row < 256; row++)
                for (int col = 0; col < 256; col++)
                {
                    short h = ElevationAtMercator(minX + (col + 0.5) * (maxX - minX) / 256, maxY - (row + 0.5) * (maxY - minY) / 256);
                    int i = 2 * (256 * row + col);
                    bytes[i] = (byte)(h >> 8);
                    bytes[i + 1] = (byte)h;
                }
            return bytes;
        }
    }

    public partial class ImageryServer
    {
        void Wms(Exchange x)
        {
            var q = x.Query;
            var account = FindAccount(q["CONNECTID"]);
            string error = null, code = null;
            double[] box = null;
            if (account == null) error = "Unknown or missing CONNECTID";
            else if (!Authorized(account, x.Request))
            {
                x.Challenge();
                ServiceException(x, 401, null, "Basic credentials of this account are required");
                return;
            }
            else if (!"WMS".Equals(q["SERVICE"], StringComparison.OrdinalIgnoreCase)) error = "SERVICE must be WMS";
            else if (!"GetMap".Equals(q["REQUEST"], StringComparison.OrdinalIgnoreCase)) { code = "OperationNotSupported"; error = "Only GetMap is served"; }
            else if (q["VERSION"] != "1.1.1") error = "VERSION must be 1.1.1";
            else if (q["LAYERS"] != "WeltaTo:Terrain") { code = "LayerNotDefined"; error = "Unknown layer " + q["LAYERS"] + "; the elevation layer is WeltaTo:Terrain"; }
            else if (q["FORMAT"] != "application/bil") { code = "InvalidFormat"; error = "FORMAT must be application/bil"; }
            else if (q["WIDTH"] != "256" || q["HEIGHT"] != "256") error = "WIDTH and HEIGHT must be 256";
            else if (q["SRS"] != "EPSG:3857") { code = "InvalidSRS"; error = "SRS must be EPSG:3857"; }
            else
            {
                var parts = (q["BBOX"] ?? "").Split(',');
                box = new double[4];
                bool ok = parts.Length == 4;
                for (int i = 0; ok && i < 4; i++)
                    ok = double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out box[i]);
                if (!ok || box[0] >= box[2] || box[1] >= box[3]) error = "BBOX must be minx,miny,maxx,maxy with min < max";
            }
            if (error != null)
                ServiceException(x, 400, code, error);
            else
                x.Send(200, "image/bil", Terrain.Tile(box[0], box[1], box[2], box[3]));
        }

        static void ServiceException(Exchange x, int status, string code, string message)
        {
            x.SendXml(status, new XElement("ServiceExceptionReport", new XAttribute("version", "1.1.1"),
                new XElement("ServiceException", code == null ? null : new XAttribute("code", code), message)),
                "application/vnd.ogc.se_xml");
        }
    }
}
