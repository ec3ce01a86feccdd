/*
 * Wraps one SensorFilter so a sensor's name and on/off flag can be bound in the filter window. The
 * flag is read and written straight through to the model object.
 */
using WeltaTo.ImageConnect.Models;
using System.ComponentModel;

namespace WeltaTo.ImageConnect.ViewModel
{
    public class SensorFilterViewModel : INotifyPropertyChanged
    {
        private SensorFilter sensorFilter;

        public event PropertyChangedEventHandler PropertyChanged;

        public SensorFilterViewModel(SensorFilter sensorFilter)
        {
            this.sensorFilter = sensorFilter;
        }

        public string Name
        {
            get
            {
                return sensorFilter.Name;
            }
        }
        public bool FilterOnSensor
        {
            get
            {
                return sensorFilter.FilterOnSensor;
            }
            set
            {
                // Notifies only on a real change, so ResetDefaults clearing sensors that are
                // already unchecked raises no events.
                if (sensorFilter.FilterOnSensor != value)
                {
                    sensorFilter.FilterOnSensor = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("FilterOnSensor"));
                    }
                }
            }
        }
    }
}
