using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace WeltaTo.ImageConnect.View
{
  /// <summary>
  /// Interaction logic for ClearCacheView.xaml
  /// </summary>
  public partial class ClearCacheView : Window
  {
    #region Construction Methods

    /// <summary>
    /// Creates the ClearCacheView with InitializeComponent.
    /// </summary>
    public ClearCacheView()
    {
      InitializeComponent();
    }
    #endregion Construction Methods
  }

  /// <summary>
  /// A IValueConverter instance used to convert bool to visiblity.
  /// </summary>
  public class BooleanVisibilityValueConverter : IValueConverter
  {
    #region IValueConverter Members

    /// <summary>
    /// The convert IValueConverter method.
    /// </summary>
    /// <param name="value">The bind value to convert.</param>
    /// <param name="targetType">The target type, not used but part of the required interface.</param>
    /// <param name="parameter">The value we're interested in converting, not used.</param>
    /// <param name="culture">CultureInfo, not used but part of the required interface.</param>
    /// <returns></returns>
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (value != null)
      {
        if ((bool)value == true)
        {
          return Visibility.Visible;
        }
        return Visibility.Collapsed;
      }
      return Visibility.Collapsed;
    }

    /// <summary>
    /// The convert back IValueConverter method.
    /// </summary>
    /// <param name="value">The object value.</param>
    /// <param name="targetType">The target type.</param>
    /// <param name="parameter">The parameter</param>
    /// <param name="culture">CultureInfo instance.</param>
    /// <returns>Any object</returns>
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new Exception("The method or operation is not implemented.");
    }

    #endregion
  }
}
