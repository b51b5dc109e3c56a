using System.Collections;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using TorvoVan;

namespace ElbeNor.Utils.Extensions
{
    public static class Extensions
    {
        /// <summary>The path with the component joined on.</summary>
        public static string stringByAppendingPathComponent(this string path, string component)
        {
            return Path.Combine(path, component);
        }

        /// <summary>The name with the characters a file name cannot hold removed.</summary>
        public static string SafeFileName(this string fileName)
        {
            return IOWrapper.SafeFileName(fileName);
        }

        /// <summary>The index of the item in the collection, or -1.</summary>
        public static int FindIndex(this ItemCollection items, object item)
        {
            return items.IndexOf(item);
        }

        public static bool IsNullOrEmpty(this IEnumerable items)
        {
            return items == null || !items.Cast<object>().Any();
        }

        /// <summary>
        /// The window's view model Result, once set, becomes its DialogResult, which closes it
        /// with that answer.
        /// </summary>
        public static void CloseOnResult(this System.Windows.Window window)
        {
            var viewModel = window.DataContext as System.ComponentModel.INotifyPropertyChanged;
            if (viewModel == null) return;
            viewModel.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "Result") window.DialogResult = (bool?)s.GetType().GetProperty("Result").GetValue(s);
            };
        }
    }
}
