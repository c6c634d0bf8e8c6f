/*
 * Converts a CoordTransParamType value, or its text, into a localized label for two enum members,
 * and maps fixed text back to the enum. Unknown text falls back to 七参数 instead of null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using GISSaaS.Coord;

namespace GIS4CAD;

internal class TransParamTypeConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value == null)
            return null;

        // Enum.TryParse accepts either a member name or a numeric string, so an int bound here
        // also resolves.
        if (Enum.TryParse(value.ToString(), out CoordTransParamType type))
        {
            if (type == CoordTransParamType.七参数)
                return StringTable.GetString(5300);

            if (type == CoordTransParamType.四参数) return StringTable.GetString(5310);
        }

        return null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value == null)
            return null;

        switch (value.ToString())
        {
            case "七参数":
                return CoordTransParamType.七参数;
            case "三参数":
                return CoordTransParamType.四参数;
        }

        // Any non-null text that matches neither case returns 七参数, so the binding source always
        // receives a valid enum.
        return CoordTransParamType.七参数;
    }
}
