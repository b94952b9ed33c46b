/*
 * Passes the value to the text box unchanged and turns text back into a nullable int: "" gives
 * null, "80" gives 80, and "abc" gives UnsetValue, so no value is pushed to the source.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Renlaza.MibBrowser.UI.Common;

public class StringToIntConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (string.IsNullOrEmpty(value.ToString()))
        {
            return null!;
        }

        if (int.TryParse(value.ToString(), out int result))
        {
            return result;
        }

        return DependencyProperty.UnsetValue;
    }
}
