/*
 * Pairs a sensor name with a flag for filtering on it.
 */
namespace WeltaTo.ImageConnect.Models
{
    public class SensorFilter
    {

        public string Name { get; set; }
        public bool FilterOnSensor { get; set; }
    }
}
