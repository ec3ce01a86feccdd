/*
 * Mutable value type for a bounding box given by its lower-left (LLX, LLY) and upper-right (URX,
 * URY) corners; ToString writes the four numbers comma-separated using invariant culture.
 */
using System.Globalization;
using System.Linq;

namespace WeltaTo.ImageConnect.Models
{
    public struct BBox
    {
        public double LLX;
        public double LLY;
        public double URX;
        public double URY;

        public BBox(double llx, double lly, double urx, double ury)
        {
            LLX = llx;
            LLY = lly;
            URX = urx;
            URY = ury;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", this.LLX, this.LLY, this.URX, this.URY);
        }
    }
}
