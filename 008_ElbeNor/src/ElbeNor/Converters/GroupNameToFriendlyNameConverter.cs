using System;
using System.Globalization;
using System.Windows.Data;

namespace ElbeNor.Converters
{
    /// <summary>
    /// Names the groups of the device's file list: files on the device, and files waiting to go.
    /// </summary>
    public class GroupNameToFriendlyNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool && (bool)value ? "On Device" : "Waiting";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
