using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Data;
using MiteNor.ZALDERENForms.CustomControls.Explorer.Data;
using MiteNor.ZALDERENForms.CustomControls.Explorer.IO;
using MiteNor.ZALDERENForms.CustomControls.Explorer.ViewModel;
using ElbeNor.Properties;

namespace MiteNor.ZALDERENForms.CustomControls.Explorer.Converters
{
    /// <summary>
    /// Converter <see cref="DirInfo" /> to string and vice versa
    /// </summary>
    public class DirInfoToStringConverter : IValueConverter
    {
        /// <summary>
        /// Convert a given <see cref="DirInfo" /> to string
        /// </summary>
        /// <param name="value"><see cref="DirInfo" /></param>
        /// <param name="targetType">Ignored</param>
        /// <param name="parameter">Ignored</param>
        /// <param name="culture">Ignored</param>
        /// <returns>Associated string. The string is the path of given <see cref="DirInfo" /></returns>
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            var di = value as DirInfo;
            if (di == null)
            {
                // Values that are not DirInfo pass through unchanged.
                return value;
            }

            return di.Path;
        }

        /// <summary>
        /// Convert a given string to <see cref="DirInfo" />
        /// </summary>
        /// <param name="value">Path of the directory</param>
        /// <param name="targetType">Ignored</param>
        /// <param name="parameter">Source of the <see cref="ExplorerWindowViewModel" /></param>
        /// <param name="culture">Ignored</param>
        /// <returns>Associated <see cref="DirInfo" /></returns>
        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            return SetCurrentDir(value as string, parameter);
        }

        /// <summary>
        /// Turns a typed path into a DirInfo. o is the view model itself or a StaticReferenceObject
        /// holding it.
        /// </summary>
        private static DirInfo SetCurrentDir(string path, object o)
        {
            // "Given DirInfoTextBox DataContext isn`t ExplorerWindowViewModel.. no CurrentDirectory could be set.
            if (o == null)
            {
                return null;
            }

            var viewModel = o as ExplorerWindowViewModel;

            if (viewModel == null)
            {
                var staticObject = o as StaticReferenceObject;
                if (staticObject != null)
                {
                    viewModel = staticObject.Data as ExplorerWindowViewModel;
                }
            }

            if (viewModel == null)
            {
                return null;
            }
            // End Get ExplorerWindowViewModel

            // Verify path
            if (string.IsNullOrWhiteSpace(path))
            {
                // Empty text means My Computer.
                path = Resources.My_Computer_String;
            }

            // My Computer
            if (path.Equals(Resources.My_Computer_String, StringComparison.CurrentCultureIgnoreCase))
            {
                // These indexes assume SystemDirectorySource is ordered Desktop, My Computer,
                // Network; reordering it breaks all three.
                return viewModel.SystemDirectorySource[1]; 
            }

            // Desktop
            if (path.Equals(Environment.SpecialFolder.Desktop.ToString(), StringComparison.CurrentCultureIgnoreCase))
            {
                // Matched against the enum name "Desktop", not a folder path.
                return viewModel.SystemDirectorySource[0]; 
            }

            // Network
            if (path.Equals("Network"))
            {
                // Unlike the two above, this match is case-sensitive.
                return viewModel.SystemDirectorySource[2];
            }

            // Is DirInfo node
            var selectedDirectoryInfo = FlattenEnumerable(viewModel.SystemDirectorySource).FirstOrDefault(d => string.Compare(d.Path, path, StringComparison.OrdinalIgnoreCase) == 0);
            if (selectedDirectoryInfo != null)
            {
                return selectedDirectoryInfo;
            }

            // Is DirInfo UncServer
            if (FileSystemWrapper.IsUncServer(path))
            {
                // A UNC server name becomes a RemotePC entry because it is not a local directory.
                return new DirInfo(path)
                {
                    DirType = DirObjectType.RemotePC,
                    Path = path
                };
            }

            if (!Directory.Exists(path))
            {
                // Keep the current directory, or Desktop when there is none
                return viewModel.CurrentDirectory ?? viewModel.SystemDirectorySource[0]; // Desktop;
            }

            DirectoryInfo di = null;
            // The DirectoryInfo constructor throws on malformed paths; that keeps the previous
            // directory.
            try
            {
                di = new DirectoryInfo(path);
            }
            catch
            {
                di = null;
            }
            
            if (di == null || !di.Exists)
            {
                // keep previous value
                return viewModel.CurrentDirectory;
            }

            return new DirInfo(di);
        }

        private static IEnumerable<DirInfo> FlattenEnumerable(IEnumerable<DirInfo> enumerable)
        {
            // Returns each level's children followed by their descendants. Only children already
            // loaded are visited.
            return enumerable.SelectMany(
              s => s.Children.Any() ? s.Children.Concat(FlattenEnumerable(s.Children)) : s.Children);
        }
    }
}
