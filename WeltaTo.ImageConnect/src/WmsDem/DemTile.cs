using System;
using System.Linq;
using Microsoft.MapPoint;

namespace WeltaTo.ImageConnect.WmsDem {
    public class DemTile
    {
        public double MinMercatorX { get; set; } // Corner of pixel nearest corner of tile.  Units are WebMercator XY
        public double MaxMercatorX { get; set; } // Corner of pixel opposite from MinMercatorX
        public double MinMercatorY { get; set; }
        public double MaxMercatorY { get; set; }
        public string QuadKey { get; set; }     // Quadkey for level 13 tile
        public bool Error { get; set; }
        public string ErrorMessage { get; set; }
        // DEM values as signed 16-bit integers
        public short[] Dem { get; set; }
        // DEM values as byte streams.  RawDem is 131072 bytes = 2 bytes/pixel * 65536 pixels.
        public byte[] RawDem {get; set;}

        private const short dgDemNoData = -32636;
        internal const int TilePixels = 256;
        internal const int ImageBands = 1;
        internal const int ImageDepth = 2;
        internal const int BilSizePixels = 65536;
        internal const int BilSizeBytes = 131072;
        internal const int PixelCount = 65536;
        internal const int ByteCount = 131072;
        internal const short DgDemNodata = -32636;

        public void SetBoundsFromQuadkey()
        {
            double minX, minY;
            double maxX, maxY;
            if (this.QuadKey == null) {
                throw new Exception("QuadKey is null");
            }
            int tileX, tileY, level;
            TileSystem.QuadKeyToTileXY(this.QuadKey, out tileX, out tileY, out level);
            TileSystem.TileXYToMercator(tileX, tileY, level, out minX, out maxY);
            this.MinMercatorX = minX;
            this.MaxMercatorY = maxY;
            TileSystem.TileXYToMercator(tileX+1, tileY+1, level, out maxX, out minY);
            this.MaxMercatorX = maxX;
            this.MinMercatorY = minY;
        }

        public DemTile()
        {
        }
    }
}
