/*
 * Property-grid converter for DisplayValue types: values stay expandable into their
 * sub-properties, and a value of type T shown as text is rendered through its GetDisplayText.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace TypeConverters
{
    internal class ValueTypeConverter<T> : ExpandableObjectConverter where T : DisplayValue
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(T))
            {
                return true;
            }
            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Any other value or target type, including a null value, falls back to
            // ExpandableObjectConverter.
            if (destinationType == typeof(string) && value is T)
            {
                return (value as DisplayValue).GetDisplayText();
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
