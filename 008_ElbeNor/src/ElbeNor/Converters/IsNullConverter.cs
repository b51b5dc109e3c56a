/*
 * Converts a bound value to true when it is null and false otherwise. ConvertBack always throws,
 * so bindings that use it must be one-way.
 */
using System;
using System.Windows.Data;

namespace ElbeNor.Converters {
    public class IsNullConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            return (value == null);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new InvalidOperationException("IsNullConverter can only be used OneWay.");
        }

    }
}
