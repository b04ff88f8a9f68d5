/*
 * Tests two value-conversion helpers directly, without a page. BooleanToVisibilityConverter maps
 * true to Visible and false to Collapsed, treats null as Visible, and the parameter "Collapsed"
 * inverts both directions. ImplicitTypeConverter.ConvertToType keeps assignable values, parses
 * strings into int, enum or relative Uri, gives null for null or unconvertible input, and throws
 * on a null target type.
 */
using System;
using System.Windows;
using VallaVex.ComponentModel;
using VallaVex.WindowsPhone7Unleashed.ValueConverters;
using Xunit;

namespace easyRing.Tests
{
    public class VallaVexTests
    {
        [Fact]
        public void BooleanToVisibilityMapsBothWaysAndCollapsedInverts()
        {
            var converter = new BooleanToVisibilityConverter();

            Assert.Equal(Visibility.Visible, converter.Convert(true, null, null, null));
            Assert.Equal(Visibility.Collapsed, converter.Convert(false, null, null, null));
            // A null input is not treated as false: it converts to Visible, the same as true.
            Assert.Equal(Visibility.Visible, converter.Convert(null, null, null, null));
            Assert.Equal(Visibility.Collapsed, converter.Convert(true, null, "Collapsed", null));
            Assert.Equal(Visibility.Visible, converter.Convert(false, null, "Collapsed", null));

            Assert.Equal(true, converter.ConvertBack(Visibility.Visible, null, null, null));
            Assert.Equal(false, converter.ConvertBack(Visibility.Collapsed, null, null, null));
            Assert.Equal(false, converter.ConvertBack(Visibility.Visible, null, "Collapsed", null));
            Assert.Equal(true, converter.ConvertBack(Visibility.Collapsed, null, "Collapsed", null));
        }

        [Fact]
        public void ImplicitTypeConverterKeepsAssignableValuesConvertsStringsAndGivesNullOtherwise()
        {
            var uri = new Uri("http://www.mobiles24.com/");
            // Assert.Same shows the value is returned as is, not rebuilt, when it already fits the
            // target type.
            Assert.Same(uri, ImplicitTypeConverter.ConvertToType(uri, typeof(object)));
            Assert.Null(ImplicitTypeConverter.ConvertToType(null, typeof(int)));

            Assert.Equal(42, ImplicitTypeConverter.ConvertToType("42", typeof(int)));
            Assert.Equal(Visibility.Collapsed, ImplicitTypeConverter.ConvertToType("Collapsed", typeof(Visibility)));
            Assert.Equal(new Uri("Images/play_white.png", UriKind.Relative), ImplicitTypeConverter.ConvertToType("Images/play_white.png", typeof(Uri)));

            // An int is neither assignable to Visibility nor a string, so the result is null
            // rather than an exception.
            Assert.Null(ImplicitTypeConverter.ConvertToType(42, typeof(Visibility)));
            Assert.Throws<ArgumentNullException>(() => ImplicitTypeConverter.ConvertToType("42", null));
        }
    }
}
