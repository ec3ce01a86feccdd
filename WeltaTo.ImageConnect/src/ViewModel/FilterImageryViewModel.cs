/*
 * Backs the imagery filter window with a bindable wrapper around a FilterImagery model. The
 * checkbox, date and show-additional-imagery properties read and write the model directly, and
 * raise PropertyChanged only when the value actually changes. The four numeric thresholds are held
 * as the raw text the user typed. Each setter parses that text as an integer, writes the model
 * only on success, and records an error message that WPF reads back through the IDataErrorInfo
 * indexer. The constructor calls ResetDefaults, so a new instance starts with default dates and
 * thresholds and with every filter unchecked.
 */
using System;
using System.Text;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows;
using WeltaTo.ImageConnect.ViewModel;
using WeltaTo.ImageConnect.Models;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;

namespace WeltaTo.ImageConnect.ViewModel
{
    public class FilterImageryViewModel : INotifyPropertyChanged, IDataErrorInfo
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// These three values live here rather than in the model; their setters only store the
        /// value and notify.
        /// </summary>
        private int additionalImageryCount;
        private int filteredImageCount;
        private bool additionalImageryDisplayed;
        

        /// <summary>
        /// Last text entered for each threshold, kept apart from the model so invalid input stays
        /// in the text box while the model keeps its last valid number.
        /// </summary>
        private string cloudCoverPercent;
        private string offNadirAngleDegrees;
        private string sunElevationDegrees;
        private string ce90Meters;
        /// <summary>
        /// Null when the matching text parsed; otherwise holds the message the indexer returns for
        /// that property.
        /// </summary>
        private string cloudCoverValidationError;
        private string offNadirValidationError;
        private string sunElevationValidationError;
        private string ce90ValidationError;

        /// <summary>
        /// Built lazily by the Sensors getter.
        /// </summary>
        private ObservableCollection<SensorFilterViewModel> sensors;

        public FilterImageryViewModel(FilterImagery model)
        {
            this.Model = model;
            ResetDefaults();
        }

        /// <summary>
        /// The model is fixed for the life of the view model, and all filter state apart from the
        /// text fields and counts lives in it.
        /// </summary>
        public FilterImagery Model { get; private set; }

        #region Public Properties

        public int AdditionalImageryCount
        {
            get
            {
                return additionalImageryCount;
            }
            set
            {
                if (additionalImageryCount != value)
                {
                    additionalImageryCount = value;
                    CallPropertyChanged("AdditionalImageryCount");
                }
            }
        }

        public int FilteredImageCount
        {
            get
            {
                return filteredImageCount;
            }
            set
            {
                if (filteredImageCount != value)
                {
                    filteredImageCount = value;
                    CallPropertyChanged("FilteredImageCount");
                }
            }
        }

        public bool AdditionalImageryDisplayed
        {
            get
            {
                return additionalImageryDisplayed;
            }
            set
            {
                if (additionalImageryDisplayed != value)
                {
                    additionalImageryDisplayed = value;
                    CallPropertyChanged("AdditionalImageryDisplayed");
                }
            }
        }

        /// <summary>
        /// Besides updating the model, a change refreshes the catalog items so additional imagery
        /// appears or disappears immediately.
        /// </summary>
        public bool ShowAdditionalImagery
        {
            get
            {
                return Model.ShowAdditionalImagery;
            }
            set
            {
                if (Model.ShowAdditionalImagery != value)
                {
                    Model.ShowAdditionalImagery = value;
                    CallPropertyChanged("ShowAdditionalImagery");

                    // ContainsCreated avoids creating the catalog view model just to refresh it.
                    // If it has not been created yet, no refresh happens, which is the case when
                    // ResetDefaults sets this property during construction.
                    if (SimpleIoc.Default.ContainsCreated<CatalogItemsViewModel>())
                    {
                        var catalogItemsVm = SimpleIoc.Default.GetInstance<CatalogItemsViewModel>();
                        catalogItemsVm.UpdateFeatures();
                    }
                }
            }
        }

        /// <summary>
        /// Each Checked property is a pass-through to the matching FilterOn flag on the model, so
        /// the checkbox and the model flag cannot disagree.
        /// </summary>
        public bool FromDateChecked
        {
            get
            {
                return Model.FilterOnFromDate;
            }
            set
            {
                if (Model.FilterOnFromDate != value)
                {
                    Model.FilterOnFromDate = value;
                    CallPropertyChanged("FromDateChecked");
                }
            }
        }

        public bool ToDateChecked
        {
            get
            {
                return Model.FilterOnToDate;
            }
            set
            {
                if (Model.FilterOnToDate != value)
                {
                    Model.FilterOnToDate = value;
                    CallPropertyChanged("ToDateChecked");
                }
            }
        }
        public bool CloudCoverChecked
        {
            get
            {
                return Model.FilterOnCloudCover;
            }
            set
            {
                if (Model.FilterOnCloudCover != value)
                {
                    Model.FilterOnCloudCover = value;
                    CallPropertyChanged("CloudCoverChecked");
                }
            }
        }
        public bool OffNadirAngleChecked
        {
            get
            {
                return Model.FilterOnOffNadirAngle;
            }
            set
            {
                if (Model.FilterOnOffNadirAngle != value)
                {
                    Model.FilterOnOffNadirAngle = value;
                    CallPropertyChanged("OffNadirAngleChecked");
                }
            }
        }
        public bool SunElevationChecked
        {
            get
            {
                return Model.FilterOnSunElevation;
            }
            set
            {
                if (Model.FilterOnSunElevation != value)
                {
                    Model.FilterOnSunElevation = value;
                    CallPropertyChanged("SunElevationChecked");
                }
            }
        }
        public bool MosaicProductChecked
        {
            get
            {
                return Model.FilterOnMosaicProduct;
            }
            set
            {
                if (Model.FilterOnMosaicProduct != value)
                {
                    Model.FilterOnMosaicProduct = value;
                    CallPropertyChanged("MosaicProductChecked");
                }
            }
        }
        public bool CE90Checked
        {
            get
            {
                return Model.FilterOnCE90;
            }
            set
            {
                if (Model.FilterOnCE90 != value)
                {
                    Model.FilterOnCE90 = value;
                    CallPropertyChanged("CE90Checked");
                }
            }
        }
        public bool SensorChecked
        {
            get
            {
                return Model.FilterOnSensor;
            }
            set
            {
                if (Model.FilterOnSensor != value)
                {
                    Model.FilterOnSensor = value;
                    CallPropertyChanged("SensorChecked");
                }
            }
        }

        /// <summary>
        /// Also raises ToDate because the indexer's ToDate error compares both dates. Without it,
        /// the ToDate error would not appear or clear when only the from date changes.
        /// </summary>
        public DateTime FromDate
        {
            get
            {
                return Model.FromDate;
            }
            set
            {
                if (Model.FromDate != value)
                {
                    Model.FromDate = value;
                    CallPropertyChanged("FromDate");
                    CallPropertyChanged("ToDate");
                }
            }
        }

        /// <summary>
        /// A value earlier than FromDate is still stored; the conflict is only reported through the
        /// indexer, not prevented.
        /// </summary>
        public DateTime ToDate
        {
            get
            {
                return Model.ToDate;
            }
            set
            {

                if (Model.ToDate != value)
                {
                    Model.ToDate = value;
                    CallPropertyChanged("ToDate");
                }
            }
        }

        /// <summary>
        /// For example, typing "45" stores 45 in the model and clears the error. Typing "4.5" or
        /// leaving the box empty keeps the text, leaves the model at its previous value and sets
        /// the error message. No range is enforced, so "-10" or "500" are accepted.
        /// </summary>
        public string CloudCoverPercent
        {
            get
            {
                return cloudCoverPercent;
            }
            set
            {
                if (cloudCoverPercent != value)
                {
                    cloudCoverPercent = value;
                    try
                    {
                        int cloudCover;
                        if (! int.TryParse(value, out cloudCover))
                        {
                            // Caught just below, so its message becomes the validation error and
                            // the model assignment is skipped.
                            throw new ArgumentException("Value for cloud cover must be an integer.");
                        }
                        Model.CloudCoverPercent = cloudCover;
                        cloudCoverValidationError = null;
                    }
                    catch (Exception exception)
                    {
                        cloudCoverValidationError = exception.Message;
                    }
                    // Raised after the error field is updated so the binding re-queries the
                    // indexer and sees the new error state.
                    CallPropertyChanged("CloudCoverPercent");
                }
            }
        }
        /// <summary>
        /// Same parse-and-record pattern as CloudCoverPercent, with its own error field.
        /// </summary>
        public string OffNadirAngleDegrees
        {
            get
            {
                return offNadirAngleDegrees;
            }
            set
            {
                if (offNadirAngleDegrees != value)
                {
                    offNadirAngleDegrees = value;
                    try
                    {
                        int offNadirAngle;
                        if (!int.TryParse(value, out offNadirAngle))
                        {
                            throw new ArgumentException("Value for off-nadir angle must be an integer.");
                        }
                        Model.OffNadirAngleDegrees = offNadirAngle;
                        offNadirValidationError = null;
                    }
                    catch (Exception exception)
                    {
                        offNadirValidationError = exception.Message;
                    }
                    CallPropertyChanged("OffNadirAngleDegrees");
                }
            }
        }
        /// <summary>
        /// Same parse-and-record pattern; the model keeps its last valid sun elevation when parsing
        /// fails.
        /// </summary>
        public string SunElevationDegrees
        {
            get
            {
                return sunElevationDegrees;
            }
            set
            {
                if (sunElevationDegrees != value)
                {
                    sunElevationDegrees = value;
                    try
                    {
                        int sunElevation;
                        if (!int.TryParse(value, out sunElevation))
                        {
                            throw new ArgumentException("Value for sun elevation must be an integer.");
                        }
                        Model.SunElevationDegrees = sunElevation;
                        sunElevationValidationError = null;
                    }
                    catch (Exception exception)
                    {
                        sunElevationValidationError = exception.Message;
                    }
                    CallPropertyChanged("SunElevationDegrees");
                }
            }
        }
        /// <summary>
        /// Same parse-and-record pattern; the model keeps its last valid CE90 value when parsing
        /// fails.
        /// </summary>
        public string CE90Meters
        {
            get
            {
                return ce90Meters;
            }
            set
            {
                if (ce90Meters != value)
                {
                    ce90Meters = value;
                    try
                    {
                        int ce90;
                        if (!int.TryParse(value, out ce90))
                        {
                            throw new ArgumentException("Value for CE90 must be an integer.");
                        }
                        Model.CE90Meters = ce90;
                        ce90ValidationError = null;
                    }
                    catch (Exception exception)
                    {
                        ce90ValidationError = exception.Message;
                    }
                    CallPropertyChanged("CE90Meters");
                }
            }
        }

        /// <summary>
        /// The wrappers are created once from Model.Sensors on first access and share the model's
        /// SensorFilter objects, so toggling a wrapper changes the model. Sensors added to the
        /// model afterwards do not appear here.
        /// </summary>
        public ObservableCollection<SensorFilterViewModel> Sensors
        {
            get
            {
                if (sensors == null)
                {
                    sensors = new ObservableCollection<SensorFilterViewModel>();
                     foreach(SensorFilter sensor in Model.Sensors)
                    {
                        sensors.Add(new SensorFilterViewModel(sensor));
                    }
                }
                return sensors;
            }
        }

        #endregion

        public void ResetDefaults()
        {
            // The default range ends at the current local time and starts two years earlier.
            DateTime defaultDateTo = DateTime.Now;
            DateTime defaultDateFrom = defaultDateTo.AddYears(-2);

            FromDate = defaultDateFrom;
            ToDate = defaultDateTo;
            // The values go through the string setters, so they are parsed, written to the model,
            // and any earlier validation errors are cleared.
            CloudCoverPercent = 50.ToString();
            SunElevationDegrees = 30.ToString();
            OffNadirAngleDegrees = 30.ToString();
            CE90Meters = 15.ToString();

            // The setters notify only when the text differs, so these calls force a refresh even
            // when a box already held its default.
            CallPropertyChanged("CloudCoverPercent");
            CallPropertyChanged("SunElevationDegrees");
            CallPropertyChanged("OffNadirAngleDegrees");
            CallPropertyChanged("CE90Meters");
            // Reading Sensors builds the wrapper collection on first use, including during
            // construction.
            foreach (SensorFilterViewModel sensorViewModel in Sensors)
            {
                sensorViewModel.FilterOnSensor = false;
            }

            // Refreshes the catalog items only if the model's value was false before.
            ShowAdditionalImagery = true;
            FromDateChecked = false;
            ToDateChecked = false;
            CloudCoverChecked = false;
            OffNadirAngleChecked = false;
            SunElevationChecked = false;
            CE90Checked = false;
            SensorChecked = false;
            MosaicProductChecked = false;
        }
        
        /// <summary>
        /// Builds a diagnostic text of the model's flags and values, the current validation errors
        /// and each sensor's flag. Because the numbers come from the model, a rejected entry shows
        /// the last valid value rather than the text in the box.
        /// </summary>
        public string GetModelStateMessage()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("FromDate.  " + Model.FilterOnFromDate + "  " + Model.FromDate);
            sb.AppendLine("ToDate.  " + Model.FilterOnToDate + "  " + Model.ToDate);
            sb.AppendLine("CloudCover.  " + Model.FilterOnCloudCover + "  " + Model.CloudCoverPercent);
            sb.AppendLine("OffNadir.  " + Model.FilterOnOffNadirAngle + "  " + Model.OffNadirAngleDegrees);
            sb.AppendLine("SunElevation.  " + Model.FilterOnSunElevation + "  " + Model.SunElevationDegrees);
            sb.AppendLine("CE90.  " + Model.FilterOnCE90 + "  " + Model.CE90Meters);
            sb.AppendLine();
            sb.AppendLine("CloudCoverError:  " + cloudCoverValidationError);
            sb.AppendLine("OffNadirError:  " + offNadirValidationError);
            sb.AppendLine("SunElevationError:  " + sunElevationValidationError);
            sb.AppendLine("CE90Error:  " + ce90ValidationError);
            sb.AppendLine();
            foreach (SensorFilter s in Model.Sensors)
            {
                sb.AppendLine(s.Name + " " + s.FilterOnSensor);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Does nothing when there are no subscribers, as while the constructor runs.
        /// </summary>
        private void CallPropertyChanged(string propertyName)
        {
            if (propertyName != null && PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region IDataErrorInfo Members

        /// <summary>
        /// No object-level error is reported; all validation is per property through the indexer.
        /// </summary>
        public string Error
        {
            get { return null; }
        }

        /// <summary>
        /// Bindings that validate through IDataErrorInfo call this with the bound property's name,
        /// and null means valid. Names other than the five handled here are always valid.
        /// </summary>
        public string this[string columnName]
        {
            get 
            {
                if (columnName == "CloudCoverPercent")
                {
                    return cloudCoverValidationError;
                }
                if (columnName == "OffNadirAngleDegrees")
                {
                    return offNadirValidationError;
                }
                if (columnName == "SunElevationDegrees")
                {
                    return sunElevationValidationError;
                }
                if (columnName == "CE90Meters")
                {
                    return ce90ValidationError;
                }
                if (columnName == "ToDate")
                {
                    // Equal dates pass; only a from date strictly later than the to date is an
                    // error, and only the ToDate binding receives it.
                    if ( this.FromDate > this.ToDate )
                    {
                        return "\"From\" date must preceed \"to\" date";
                    }
                    
                        return null;
                    
                }
                return null;
            }
        }

        #endregion

    }
}
