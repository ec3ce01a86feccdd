/*
 * Looks up the image filter window and returns its view model, or null when no window is returned,
 * so callers must check for null.
 */
using WeltaTo.ImageConnect.ViewModel;
using WeltaTo.ImageConnect.Models;
using WeltaTo.ImageConnect.View;

namespace WeltaTo.ImageConnect.Services
{
    public class FilterImageryService
    {      
        public static FilterImageryViewModel GetFilterImageryViewModel()
        {
            var window = ImageFilterWindow.GetImageFilterWindow();
            if (window == null)
            {
                return null;
            }
            return window.ViewModel;
        }
    }
}
