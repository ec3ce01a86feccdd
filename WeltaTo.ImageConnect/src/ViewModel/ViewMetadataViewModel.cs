using WeltaTo.ImageConnect.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace WeltaTo.ImageConnect.ViewModel
{
    public class ViewMetadataViewModel
    {
        private HashSet<string> ignoredFields = new HashSet<string>()
            {
                "id",
                "FeatureId",
                "IsSelected",
                "IsColor",
                "Headline",
                "Geometry"
            };

        public string LayerName { get; set; }
        public string FeatureId { get; set; }

        // Dictionary of properties to values.  Kept in alphabetical order. 
        public SortedDictionary<string, object> Properties { get; private set; }

        public ViewMetadataViewModel(CatalogFeature feature)
        {
            LayerName = feature.Headline;
            FeatureId = feature.FeatureId; 

            // Use regex to separate out the property name into words for better UI formatting.
            // Code from here:
            // http://stackoverflow.com/questions/773303/splitting-camelcased-words
            var r = new Regex(@"((?<=[a-z])(?=[A-Z]))|((?<=[A-Z])(?=[A-Z][a-z]))");

            this.Properties = new SortedDictionary<string, object>();
            var properties = feature.GetType().GetProperties();
            foreach (var property in properties)
            { 
                // Don't display some properties in the view metadata view.
                if (ignoredFields.Contains(property.Name))
                    continue;

                // Prettify the name of the property for UI display purposes.
                var formattedPropertyName = r.Replace(property.Name, " ");

                // Extract the value of the property from the object.
                // If it is a C# Datetime value then do a little formatting, 
                // otherwise just set the output to the object.
                var propertyValue = property.GetValue(feature, null);
                if (propertyValue is DateTime)
                {
                    propertyValue = ((DateTime)propertyValue).ToString(AddInEnvironment.ISO_8601_DateTimeUTC_Format);
                }
                // Don't display NaN in the pane.
                else if (propertyValue is double && double.IsNaN((double)propertyValue))
                {
                    propertyValue = "";
                }
                // Set the property name and its value.
                this.Properties[formattedPropertyName] = propertyValue;
            }
        }
    }
}
