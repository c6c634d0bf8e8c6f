/*
 * Binding converter that inverts a bool into a visibility: false shows the element, true or null
 * collapses it, and converting back returns the value unchanged.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace GIS4CAD;

internal class BoolReverse2VisibiltyConventer : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value == null)
            return Visibility.Collapsed;

        // A non-null value that is not a bool throws InvalidCastException.
        if (!(bool)value) return Visibility.Visible;

        return Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => value;
}
