/*
 * Converts between bool and Visibility for data bindings. By default true maps to Visible and
 * false to Collapsed. Passing the string "Collapsed" as the parameter inverts both directions, so
 * false with "Collapsed" gives Visible, and Visible with "Collapsed" gives false. A parameter that
 * is not a string makes the cast throw.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace VallaVex.WindowsPhone7Unleashed.ValueConverters
{
    public class BooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string visibleIfFalse = (string)parameter;

            // A null value is treated as true, so it yields Visible unless the mapping is
            // inverted.
            if (value == null || (bool)value)
            {
                return (visibleIfFalse == "Collapsed") ?
                    Visibility.Collapsed : Visibility.Visible;
            }
            else
            {
                return (visibleIfFalse == "Collapsed") ?
                    Visibility.Visible : Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string visibleIfFalse = (string)parameter;

            // A null value is read as Visible, and any value other than Visible, such as
            // Collapsed, takes the second branch.
            if (value == null || (Visibility)value == Visibility.Visible)
            {
                return (visibleIfFalse != "Collapsed");
            }
            else
            {
                return (visibleIfFalse == "Collapsed");
            }
        }
    }
}
