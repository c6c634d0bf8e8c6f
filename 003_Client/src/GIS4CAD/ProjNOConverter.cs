/*
 * Turns a zone width of 1.5, 3 or 6 into a localized label from StringTable and maps fixed label
 * text back to the number; anything else yields null in both directions.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace GIS4CAD;

internal class ProjNOConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value == null)
            return null;

        // The value is parsed from its ToString text, so both numbers and numeric strings work;
        // for example "3" parses to 3.0 and matches.
        if (double.TryParse(value.ToString(), out var no))
        {
            if (no == 1.5) return StringTable.GetString(5216);

            if (no == 3) return StringTable.GetString(5230);

            if (no == 6) return StringTable.GetString(5244);
        }

        return null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value == null)
            return null;

        // Only these exact strings map back; 1.5 comes back boxed as a double, while 3 and 6 come
        // back boxed as ints.
        switch (value.ToString())
        {
            case "1.5带分度":
                return 1.5;
            case "3带分度":
                return 3;
            case "6带":
                return 6;
        }

        return null;
    }
}
