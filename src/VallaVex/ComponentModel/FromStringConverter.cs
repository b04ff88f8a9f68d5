using System;
using System.ComponentModel;
using System.Globalization;

namespace VallaVex.ComponentModel
{
    /// <summary>
    /// Converts a string to the type given to the constructor: an enum by name, a Uri, or any
    /// IConvertible type through Convert.ChangeType.
    /// </summary>
    public class FromStringConverter : TypeConverter
    {
        private readonly Type type;

        public FromStringConverter(Type type)
        {
            this.type = type;
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string text = (string)value;
            if (type.IsEnum)
            {
                return Enum.Parse(type, text);
            }
            if (type == typeof(Uri))
            {
                return new Uri(text, UriKind.RelativeOrAbsolute);
            }
            return Convert.ChangeType(text, type, culture);
        }
    }
}
