/*
 * Lets a group of radio buttons share one string property. Each button's ConverterParameter names
 * its value, the button is checked when the property equals that value, and checking the button
 * writes the value back.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Renlaza.MibBrowser.UI.Common;

public class StringToBooleanConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Convierte el valor de `Protocol` en true si es igual al `ConverterParameter`
        return value != null && value.ToString() == parameter.ToString()!;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Convierte el valor de vuelta a `string` si el `RadioButton` está activado
        if (!(bool)value)
        {
            return Binding.DoNothing;//This means that if the value is false, the binding will not be updated
        }

        return parameter.ToString()!;
    }
}
