/*
 * Holds a longitude and latitude rectangle as four settable doubles, given to the constructor as
 * min and max longitude, then min and max latitude. Nothing checks their ranges or that each
 * minimum is below its maximum.
 */
using System;


namespace WeltaTo.OGCUtility
{
    public class LatLonBoundingBox
    {
        public Double MinLongitude { get; set; }
        public Double MaxLongitude { get; set; }

        public Double MinLatitude { get; set; }
        public Double MaxLatitude { get; set; }

        public LatLonBoundingBox(Double minLongitude, Double maxLongitude, Double minLatitude, Double maxLatitude)
        {
            MinLongitude = minLongitude;
            MaxLongitude = maxLongitude;
            MinLatitude = minLatitude;
            MaxLatitude = maxLatitude;
        }
    }
}
