using System;
using System.Text;

namespace Microsoft.MapPoint
{
    /// <summary>
    /// Web Mercator (EPSG:3857) tiling of 256-pixel tiles with quadkeys: at level n the world is
    /// 2^n by 2^n tiles, tile (0, 0) at the north-west corner, x growing east and y growing south.
    /// </summary>
    public static class TileSystem
    {
        private const double EarthRadius = 6378137;
        private const double MinLatitude = -85.05112878;
        private const double MaxLatitude = 85.05112878;
        private const double MinLongitude = -180;
        private const double MaxLongitude = 180;
        private const int TileSize = 256;
        // Half the extent of the projected world in metres: it spans -HalfCircumference..HalfCircumference in x and y.
        private const double HalfCircumference = Math.PI * EarthRadius;

        private static double Clip(double n, double minValue, double maxValue)
        {
            return Math.Min(Math.Max(n, minValue), maxValue);
        }

        /// <summary>Number of tiles along each axis at the level.</summary>
        public static int TilesAtLevel(int level)
        {
            return 1 << level;
        }

        /// <summary>Ground size of one pixel in projected metres (at the equator) at the level.</summary>
        public static double PixelSizeMeters(int level)
        {
            return 2 * HalfCircumference / ((double)TileSize * TilesAtLevel(level));
        }

        /// <summary>Map scale (1 : N) at the latitude and level for a screen of the given dpi.</summary>
        public static double MapScale(double latitude, int level, double screenDpi)
        {
            double groundResolution = Math.Cos(Clip(latitude, MinLatitude, MaxLatitude) * Math.PI / 180) * PixelSizeMeters(level);
            return groundResolution * screenDpi / 0.0254;
        }

        public static void LatLongToPixelXY(double latitude, double longitude, int level, out int pixelX, out int pixelY)
        {
            latitude = Clip(latitude, MinLatitude, MaxLatitude);
            longitude = Clip(longitude, MinLongitude, MaxLongitude);

            double x = (longitude + 180) / 360;
            double sinLatitude = Math.Sin(latitude * Math.PI / 180);
            double y = 0.5 - Math.Log((1 + sinLatitude) / (1 - sinLatitude)) / (4 * Math.PI);

            double mapSize = (double)TileSize * TilesAtLevel(level);
            pixelX = (int)Clip(x * mapSize + 0.5, 0, mapSize - 1);
            pixelY = (int)Clip(y * mapSize + 0.5, 0, mapSize - 1);
        }

        public static void LatLongToTileXY(double latitude, double longitude, int level, out int tileX, out int tileY)
        {
            int pixelX, pixelY;
            LatLongToPixelXY(latitude, longitude, level, out pixelX, out pixelY);
            tileX = pixelX / TileSize;
            tileY = pixelY / TileSize;
        }

        /// <summary>Tile coordinates (with the fraction within the tile) of a point in EPSG:3857 metres.</summary>
        public static void MercatorToTileXY(double mercatorX, double mercatorY, int level, out double tileX, out double tileY)
        {
            double tileMeters = 2 * HalfCircumference / TilesAtLevel(level);
            tileX = (mercatorX + HalfCircumference) / tileMeters;
            tileY = (HalfCircumference - mercatorY) / tileMeters;
        }

        /// <summary>EPSG:3857 metres of the tile's top-left (north-west) corner.</summary>
        public static void TileXYToMercator(int tileX, int tileY, int level, out double mercatorX, out double mercatorY)
        {
            double tileMeters = 2 * HalfCircumference / TilesAtLevel(level);
            mercatorX = -HalfCircumference + tileX * tileMeters;
            mercatorY = HalfCircumference - tileY * tileMeters;
        }

        public static string TileXYToQuadKey(int tileX, int tileY, int level)
        {
            var quadKey = new StringBuilder();
            for (int i = level; i > 0; i--)
            {
                char digit = '0';
                int mask = 1 << (i - 1);
                if ((tileX & mask) != 0)
                {
                    digit++;
                }
                if ((tileY & mask) != 0)
                {
                    digit++;
                    digit++;
                }
                quadKey.Append(digit);
            }
            return quadKey.ToString();
        }

        public static void QuadKeyToTileXY(string quadKey, out int tileX, out int tileY, out int level)
        {
            tileX = tileY = 0;
            level = quadKey.Length;
            for (int i = level; i > 0; i--)
            {
                int mask = 1 << (i - 1);
                switch (quadKey[level - i])
                {
                    case '0':
                        break;
                    case '1':
                        tileX |= mask;
                        break;
                    case '2':
                        tileY |= mask;
                        break;
                    case '3':
                        tileX |= mask;
                        tileY |= mask;
                        break;
                    default:
                        throw new ArgumentException("Invalid QuadKey digit sequence.");
                }
            }
        }
    }
}
