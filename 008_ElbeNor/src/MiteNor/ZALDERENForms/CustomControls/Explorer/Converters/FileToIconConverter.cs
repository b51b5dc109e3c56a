/*
 * Turns a file path into the shell icon associated with it, as a WPF image. Each result is kept
 * per path in a cache guarded by a lock, so repeated bindings extract each icon only once.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MiteNor.ZALDERENForms.CustomControls.Explorer.Converters
{
    /// <summary>
    /// The icon of a file or folder path, as an image; icons are cached until the cache is cleared.
    /// </summary>
    public class FileToIconConverter : IValueConverter
    {
        /// <summary>
        /// Keys ignore case, so C:\A.txt and c:\a.txt share one entry.
        /// </summary>
        private readonly Dictionary<string, ImageSource> _cache = new Dictionary<string, ImageSource>(StringComparer.OrdinalIgnoreCase);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string path = value as string;
            // Directories and missing files give null and are not cached.
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path)) return null;
            lock (_cache)
            {
                ImageSource image;
                if (_cache.TryGetValue(path, out image)) return image;
                try
                {
                    using (Icon icon = Icon.ExtractAssociatedIcon(path))
                    {
                        image = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    }
                }
                catch (Exception)
                {
                    image = null;
                }
                // A failed extraction is stored as null too, so it is not retried until the cache
                // is cleared.
                _cache[path] = image;
                return image;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The next Convert of each path extracts its icon again.
        /// </summary>
        public void ClearInstanceCache()
        {
            lock (_cache) _cache.Clear();
        }
    }
}
