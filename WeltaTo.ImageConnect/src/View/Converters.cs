namespace WeltaTo.ImageConnect.View
{
  using System;
  using System.Windows;
  using System.Windows.Data;

  /// <summary>
  /// Inverted boolean to visible/collapsed converter
  /// </summary>
  public class InvertedBooleanVisibilityValueConverter : IValueConverter
  {
    /// <summary>
    /// Interface method implementation
    /// </summary>
    /// <param name="value">object value to convert</param>
    /// <param name="targetType">Unused</param>
    /// <param name="parameter">Unused</param>
    /// <param name="culture">Unused</param>
    /// <returns>the converted value</returns>
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (value != null)
      {
        if ((bool)value == true)
        {
          return Visibility.Collapsed;
        }
        return Visibility.Visible;
      }
      return Visibility.Visible;
    }

    /// <summary>
    /// Interface method implementation
    /// </summary>
    /// <param name="value">object value to convert</param>
    /// <param name="targetType">Unused</param>
    /// <param name="parameter">Unused</param>
    /// <param name="culture">Unused</param>
    /// <returns>Not implemented</returns>
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new Exception("The method or operation is not implemented.");
    }
  }

  /// <summary>
  /// IValueConverter to convert object values to strings.
  /// </summary>
  [ValueConversion(typeof(Enum), typeof(string))]
  public class EnumConverter : IValueConverter
  {
    #region IValueConverter_Members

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
      return value.ToString();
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
      if (value != null)
      {
        // Perform the conversion from Label in the UI to the Enum value the viewmodel expects for
        // EvApplicationType.
        return Enum.Parse(targetType, value.ToString(), true);
      }

      return null;
    }
    #endregion
  }

  /// <summary>
  /// Inverted Boolean Converter
  /// </summary>
  public class InvertedBooleanValueConverter : IValueConverter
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
      return ConvertBool(value);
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
      return ConvertBool(value);
    }

    /// <summary>
    /// Helper method to convert the incoming value to the opposite bool.
    /// </summary>
    /// <param name="value">The bind value to convert.</param>
    /// <returns>The opposite boolean value.</returns>
    private bool ConvertBool(object value)
    {
      return value is bool && !(bool)value;
    }
    #endregion
  }
}
