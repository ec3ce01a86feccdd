// Stands in for the imagery service's WMTS 1.0 (/earthservice/wmtsaccess): GetCapabilities listing
// WeltaTo:ImageryTileService and, for a VISNAV account, WeltaTo:VisnavLC in the EPSG:3857 tile matrix
// set; GetTile answers a blank 256x256 tile in the requested format (the imagery itself is not served).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace ImageryServices
{
    public partial class ImageryServer
    {
        public static readonly XNamespace WmtsNs = "http://www.opengis.net/wmts/1.0";
        public const string TileMatrixSetId = "EPSG:3857";
        public const int MaxTileLevel = 20;
        const double HalfCircumference = 20037508.3427892;

        static List<string> TileLayers(Account a)
        {
            var layers = new List<string> { "WeltaTo:ImageryTileService" };
            if (a.Visnav) layers.Add("WeltaTo:VisnavLC");
            return layers;
        }

        void Wmts(Exchange x)
        {
            try
            {
                var account = OgcAccount(x);
                string service = x.Query["SERVICE"];
                if (service != null && !service.Equals("WMTS", StringComparison.OrdinalIgnoreCase))
                    throw new OgcException(400, "InvalidParameterValue", "service", "This endpoint serves WMTS");
                string request = x.Query["REQUEST"] ?? "";
                if (request.Equals("GetCapabilities", StringComparison.OrdinalIgnoreCase))
                    x.SendXml(200, WmtsCapabilities(x, account));
                else if (request.Equals("GetTile", StringComparison.OrdinalIgnoreCase))
                    GetTile(x, account);
                else
                    throw new OgcException(400, request.Length == 0 ? "MissingParameterValue" : "OperationNotSupported", "request", "WMTS serves GetCapabilities and GetTile");
            }
            catch (OgcException e)
            {
                x.SendXml(e.Status, ExceptionReport(e));
            }
        }

        XElement WmtsCapabilities(Exchange x, Account a)
        {
            string href = x.BaseUrl + WmtsPath + "?ConnectId=" + a.ConnectId + "&";
            Func<string, XElement> operation = name => new XElement(OwsNs + "Operation", new XAttribute("name", name),
                new XElement(OwsNs + "DCP", new XElement(OwsNs + "HTTP", new XElement(OwsNs + "Get", new XAttribute(XlinkNs + "href", href),
                    new XElement(OwsNs + "Constraint", new XAttribute("name", "GetEncoding"),
                        new XElement(OwsNs + "AllowedValues", new XElement(OwsNs + "Value", "KVP")))))));
            return new XElement(WmtsNs + "Capabilities", new XAttribute("version", "1.0.0"),
                new XAttribute("xmlns", WmtsNs), new XAttribute(XNamespace.Xmlns + "ows", OwsNs), new XAttribute(XNamespace.Xmlns + "xlink", XlinkNs),
                new XElement(OwsNs + "ServiceIdentification",
                    new XElement(OwsNs + "Title", "Imagery tiles (stand-in)"),
                    new XElement(OwsNs + "ServiceType", "OGC WMTS"),
                    new XElement(OwsNs + "ServiceTypeVersion", "1.0.0")),
                new XElement(OwsNs + "ServiceProvider", new XElement(OwsNs + "ProviderName", "WeltaTo")),
                new XElement(OwsNs + "OperationsMetadata", operation("GetCapabilities"), operation("GetTile")),
                new XElement(WmtsNs + "Contents",
                    TileLayers(a).Select(layer => new XElement(WmtsNs + "Layer",
                        new XElement(OwsNs + "Title", layer == "WeltaTo:VisnavLC" ? "VISNAV land cover" : "Imagery"),
                        new XElement(OwsNs + "WGS84BoundingBox", new XElement(OwsNs + "LowerCorner", "-180 -85.0511287798"), new XElement(OwsNs + "UpperCorner", "180 85.0511287798")),
                        new XElement(OwsNs + "Identifier", layer),
                        new XElement(WmtsNs + "Style", new XAttribute("isDefault", "true"), new XElement(OwsNs + "Identifier", "default")),
                        new XElement(WmtsNs + "Format", "image/png"),
                        new XElement(WmtsNs + "Format", "image/jpeg"),
                        layer == "WeltaTo:VisnavLC" ? null : new XElement(WmtsNs + "Dimension",
                            new XElement(OwsNs + "Identifier", "featureProfile"),
                            new XElement(WmtsNs + "Default", "Global_Currency_Profile"),
                            new XElement(WmtsNs + "Value", "Global_Currency_Profile"),
                            new XElement(WmtsNs + "Value", "Default_Profile"),
                            new XElement(WmtsNs + "Value", "Mapmaker_Profile_Vector")),
                        new XElement(WmtsNs + "TileMatrixSetLink", new XElement(WmtsNs + "TileMatrixSet", TileMatrixSetId)))),
                    new XElement(WmtsNs + "TileMatrixSet",
                        new XElement(OwsNs + "Identifier", TileMatrixSetId),
                        new XElement(OwsNs + "SupportedCRS", "urn:ogc:def:crs:EPSG::3857"),
                        Enumerable.Range(0, MaxTileLevel + 1).Select(z => new XElement(WmtsNs + "TileMatrix",
                            new XElement(OwsNs + "Identifier", TileMatrixSetId + ":" + z),
                            // 256-pixel tiles, 0.28 mm pixels
                            new XElement(WmtsNs + "ScaleDenominator", (2 * HalfCircumference / 256 / (1 << z) / 0.00028).ToString("R", ServiceData.Inv)),
                            new XElement(WmtsNs + "TopLeftCorner", "-20037508.3427892 20037508.3427892"),
                            new XElement(WmtsNs + "TileWidth", 256),
                            new XElement(WmtsNs + "TileHeight", 256),
                            new XElement(WmtsNs + "MatrixWidth", 1 << z),
                            new XElement(WmtsNs + "MatrixHeight", 1 << z))))));
        }

        void GetTile(Exchange x, Account a)
        {
            string layer = x.Query["LAYER"];
            if (layer == null || !TileLayers(a).Contains(layer))
                throw new OgcException(400, "InvalidParameterValue", "layer", "Layer " + layer + " is not available to this account");
            if (x.Query["TILEMATRIXSET"] != TileMatrixSetId)
                throw new OgcException(400, "InvalidParameterValue", "tileMatrixSet", "The tile matrix set is " + TileMatrixSetId);
            string matrix = x.Query["TILEMATRIX"] ?? "";
            int level, row, col;
            if (!int.TryParse(matrix.Substring(matrix.LastIndexOf(':') + 1), out level) || level < 0 || level > MaxTileLevel)
                throw new OgcException(400, "InvalidParameterValue", "tileMatrix", "Unknown tile matrix " + matrix);
            if (!int.TryParse(x.Query["TILEROW"], out row) || !int.TryParse(x.Query["TILECOL"], out col) || row < 0 || col < 0 || row >= 1 << level || col >= 1 << level)
                throw new OgcException(400, "TileOutOfRange", "tileRow", "The tile is outside tile matrix " + matrix);
            string format = x.Query["FORMAT"] ?? x.Query["layerFormat"] ?? "image/png";
            if (format != "image/png" && format != "image/jpeg")
                throw new OgcException(400, "InvalidParameterValue", "format", "Tiles are image/png or image/jpeg");
            x.Send(200, format, BlankTile(format));
        }

        static readonly Dictionary<string, byte[]> blankTiles = new Dictionary<string, byte[]>();

        /// <summary>A 256x256 tile: transparent PNG, or white JPEG.</summary>
        static byte[] BlankTile(string format)
        {
            lock (blankTiles)
            {
                byte[] bytes;
                if (!blankTiles.TryGetValue(format, out bytes))
                {
                    using (var bitmap = new Bitmap(256, 256, PixelFormat.Format32bppArgb))
                    using (var stream = new MemoryStream())
                    {
                        using (var g = Graphics.FromImage(bitmap))
                            g.Clear(format == "image/png" ? Color.Transparent : Color.White);
                        bitmap.Save(stream, format == "image/png" ? ImageFormat.Png : ImageFormat.Jpeg);
                        blankTiles[format] = bytes = stream.ToArray();
                    }
                }
                return bytes;
            }
        }
    }
}
