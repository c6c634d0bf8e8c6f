// The .NET type in which a field's values are written to a file or a database column.
using System;
using NetTopologySuite.IO;

namespace GISSaaS.IO.Format
{
    internal static class FieldTypes
    {
        public static Type GetValueType(this DbaseFieldDescriptor field)
        {
            Type type = field.Type;
            if (type == typeof(string) || type == typeof(bool) || type == typeof(DateTime))
            {
                return type;
            }
            if (field.DecimalCount > 0)
            {
                return typeof(double);
            }
            return type == typeof(long) || type == typeof(ulong) || type == typeof(uint) ? typeof(long) : typeof(int);
        }
    }
}
