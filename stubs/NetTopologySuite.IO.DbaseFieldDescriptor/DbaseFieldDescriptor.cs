// Stand-in for DbaseFieldDescriptor of the unserved NetTopologySuite.IO.ShapeFile package, with the vendor's IsPrimaryKey and GetDbaseField.
using System;

namespace NetTopologySuite.IO
{
    public class DbaseFieldDescriptor
    {
        private Type type;

        public string Name { get; set; }

        public char DbaseType { get; set; }

        public int Length { get; set; }

        public int DecimalCount { get; set; }

        public bool IsPrimaryKey { get; set; }

        /// <summary>
        /// The .NET type the field was made for while its dBase type still fits it, else the type of the dBase type.
        /// </summary>
        public Type Type
        {
            get
            {
                if (type != null && GetDbaseType(type) == DbaseType)
                {
                    return type;
                }
                switch (DbaseType)
                {
                    case 'L':
                        return typeof(bool);
                    case 'D':
                        return typeof(DateTime);
                    case 'N':
                    case 'F':
                        if (DecimalCount > 0)
                        {
                            return typeof(double);
                        }
                        return Length > 11 ? typeof(long) : typeof(int);
                    default:
                        return typeof(string);
                }
            }
        }

        public static char GetDbaseType(Type type)
        {
            if (type == typeof(string) || type == typeof(char))
            {
                return 'C';
            }
            if (type == typeof(bool))
            {
                return 'L';
            }
            if (type == typeof(DateTime))
            {
                return 'D';
            }
            if (type == typeof(double) || type == typeof(float) || type == typeof(decimal) ||
                type == typeof(int) || type == typeof(long) || type == typeof(short) ||
                type == typeof(uint) || type == typeof(ulong) || type == typeof(ushort) ||
                type == typeof(byte) || type == typeof(sbyte))
            {
                return 'N';
            }
            throw new NotSupportedException(type + " has no dBase field type");
        }

        public static DbaseFieldDescriptor GetDbaseField(string name, Type type)
        {
            var field = new DbaseFieldDescriptor { Name = name, DbaseType = GetDbaseType(type), type = type };
            switch (field.DbaseType)
            {
                case 'C':
                    field.Length = 254;
                    break;
                case 'L':
                    field.Length = 1;
                    break;
                case 'D':
                    field.Length = 8;
                    break;
                default:
                    if (type == typeof(double) || type == typeof(float) || type == typeof(decimal))
                    {
                        field.Length = 20;
                        field.DecimalCount = 8;
                    }
                    else
                    {
                        field.Length = type == typeof(long) || type == typeof(ulong) || type == typeof(uint) ? 20 : 11;
                    }
                    break;
            }
            return field;
        }
    }
}
