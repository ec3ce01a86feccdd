/*
 * Holds the user's imagery filter settings: an on/off flag for each criterion, the criterion
 * values, a date range and a list of sensors. The four numeric setters throw ArgumentException
 * when given a value outside their bounds, but they check only when the value actually changes, so
 * assigning the current value again never throws. The date and flag properties accept any value.
 * CreateDefault returns a filter whose list holds five named sensors, none of them flagged.
 */
using System;
using System.Collections.Generic;

namespace WeltaTo.ImageConnect.Models
{
    public class FilterImagery
    {
        /// <summary>
        /// All bounds are inclusive and are used both by the setters and in their error messages.
        /// </summary>
        public const int MinCloudCoverPercent = 0;
        public const int MaxCloudCoverPercent = 100;
        public const int MinOffNadirAngle = 0;
        public const int MaxOffNadirAngle = 90;
        public const int MinSunElevation = 0;
        public const int MaxSunElevation = 90;
        /// <summary>
        /// CE90 has only a lower bound; any non-negative value is accepted.
        /// </summary>
        public const int MinCE90 = 0;

        public bool ShowAdditionalImagery { get; set; }
        public bool FilterOnFromDate { get; set; }
        public bool FilterOnToDate { get; set; }
        public bool FilterOnCloudCover { get; set; }
        public bool FilterOnOffNadirAngle { get; set; }
        public bool FilterOnSensor { get; set; }
        public bool FilterOnSunElevation { get; set; }
        public bool FilterOnCE90 { get; set; }
        public bool FilterOnMosaicProduct { get; set; }

        /// <summary>
        /// The backing fields start at 0, which lies inside every range, so a new filter already
        /// holds valid values.
        /// </summary>
        int cloudCoverPercent, offNadirAngleDegrees, sunElevationDegrees, ce90Meters; 
        
        public int CloudCoverPercent
        {
            get { return cloudCoverPercent; }
            set
            {
                // Range checking runs only on a change: setting 100 is accepted, while setting 101
                // throws and leaves the old value in place.
                if (cloudCoverPercent != value)
                {
                    if (value < MinCloudCoverPercent || value > MaxCloudCoverPercent)
                    {
                        throw new ArgumentException(string.Format("Cloud cover percent must be in range {0}-{1}.",
                            MinCloudCoverPercent,
                            MaxCloudCoverPercent));
                    }
                    cloudCoverPercent = value;
                }
            }
        }

        public int OffNadirAngleDegrees {
            get { return offNadirAngleDegrees; }
            set
            {
                if (offNadirAngleDegrees != value)
                {
                    if (value < MinOffNadirAngle || value > MaxOffNadirAngle)
                    {
                        throw new ArgumentException(string.Format("Off-nadir angle must be in range {0}-{1}.",
                            MinOffNadirAngle,
                            MaxOffNadirAngle));
                    }
                    offNadirAngleDegrees = value;
                }
            }
        }

        public int SunElevationDegrees
        {
            get { return sunElevationDegrees; }
            set
            {
                if (sunElevationDegrees != value)
                {
                    if (value < MinSunElevation || value > MaxSunElevation)
                    {
                        throw new ArgumentException(string.Format("Sun elevation must be in range {0}-{1}.",
                            MinSunElevation,
                            MaxSunElevation));
                    }
                    sunElevationDegrees = value;
                }
            }
        }

        public int CE90Meters
        {
            get { return ce90Meters; }
            set
            {
                if (ce90Meters != value)
                {
                    // Only negative values are rejected here.
                    if (value < MinCE90)
                    {
                        throw new ArgumentException(string.Format("CE90 must be >= {0}.", MinCE90));
                    }
                    ce90Meters = value;
                }
            }
        }

        /// <summary>
        /// FromDate and ToDate are not checked against each other and default to DateTime.MinValue.
        /// </summary>
        public DateTime FromDate { get; set; }

        public DateTime ToDate { get; set; }

        /// <summary>
        /// The setter is private, so the list is created once in the constructor and only its
        /// contents change.
        /// </summary>
        public List<SensorFilter> Sensors { get; private set; }

        public FilterImagery()
        {
            Sensors = new List<SensorFilter>();
        }

        public static FilterImagery CreateDefault()
        {
            // The collection initializer adds the five sensors to the list created by the
            // constructor rather than replacing it.
            return new FilterImagery()
            {
                Sensors = 
                { 
                    new SensorFilter() {Name= "QB02"}, 
                    new SensorFilter() {Name= "GE01"},
                    new SensorFilter() {Name= "WV01"},
                    new SensorFilter() {Name= "WV02"},
                    new SensorFilter() {Name= "WV03"}
                }
            };
        }
    }
}
