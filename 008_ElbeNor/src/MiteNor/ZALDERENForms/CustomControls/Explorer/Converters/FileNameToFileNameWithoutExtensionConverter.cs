/*
 * Turns a path string into a display name for a binding. Directories are shown by their name, and
 * other paths by their name without the extension. Anything that is not a non-blank string passes
 * through unchanged. The conversion works one way only.
 */
using MiteNor.ZALDERENForms.CustomControls.Explorer.IO;
using System;
using System.Globalization;
using System.Windows.Data;

namespace MiteNor.ZALDERENForms.CustomControls.Explorer.Converters
{
    public class FileNameToFileNameWithoutExtensionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var v = value as string;
            if (string.IsNullOrWhiteSpace(v))
            {
                return v;
            }

            // Directories take the plain-name branch, so only non-directories reach the
            // extension-stripping call below.
            if (FileSystemWrapper.IsDirectory(v))
            {
                return FileSystemWrapper.GetName(v);
            }

            v = FileSystemWrapper.GetNameWithoutExtension(v);
            if (!string.IsNullOrWhiteSpace(v))
            {
                return v;
            }

            //A name without text before the extension is shown unchanged
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
