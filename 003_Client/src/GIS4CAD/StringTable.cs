// The string table of the client converters: their literals, looked up by id.
using System.Collections.Generic;

namespace GIS4CAD;

internal static class StringTable
{
    private static readonly Dictionary<int, string> Strings = new Dictionary<int, string>
    {
        // ProjNOConverter.cs
        { 5216, "1.5带分度" },
        { 5230, "3带分度" },
        { 5244, "6带" },
        // TransParamTypeConverter.cs
        { 5300, "七参数" },
        { 5310, "三参数" },
    };

    public static string GetString(int id)
    {
        // An unknown id throws KeyNotFoundException. The converters' ConvertBack repeats these
        // literals, so edit both together.
        return Strings[id];
    }
}
