/*
 * Converts a value to a requested type. Null values and values already assignable to the type are
 * returned unchanged. Otherwise the value goes through a TypeConverter taken from the type's own
 * TypeConverterAttribute, or through a FromStringConverter, and the result is null when that
 * converter rejects the value's type.
 */
using System;
using System.ComponentModel;
using System.Reflection;



namespace VallaVex.ComponentModel
{
	static class ImplicitTypeConverter
	{
		public static object ConvertToType (object value, Type type)
		{
            ArgumentValidator.AssertNotNull(type, "type");
			if (value == null ||
					type.IsAssignableFrom (value.GetType ()))
			{
				return value;
			}

			TypeConverter typeConverter = GetTypeConverter (type);

			if (typeConverter != null &&
					typeConverter.CanConvertFrom (value.GetType ()))
			{
				return typeConverter.ConvertFrom (value);
			}

			return null;
		}

		public static TypeConverter GetTypeConverter (Type type)
		{
			TypeConverterAttribute attribute = (TypeConverterAttribute)Attribute.GetCustomAttribute (type,
				typeof(TypeConverterAttribute), false);

			// If the attributed converter type cannot be resolved, or creating it throws, this
			// falls through to the FromStringConverter; if the created object is not a
			// TypeConverter, the result is null instead.
			if (attribute != null)
			{
				try
				{
					Type converterType = Type.GetType (attribute.ConverterTypeName, false);

					if (converterType != null)
					{
						return Activator.CreateInstance (converterType) as TypeConverter;
					}
				}
				catch (Exception)
				{
				}
			}

			return new FromStringConverter (type);
		}
	}
}
