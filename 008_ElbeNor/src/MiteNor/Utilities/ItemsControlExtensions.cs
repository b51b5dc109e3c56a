using System.Collections;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace MiteNor.Utilities
{
    public static class ItemsControlExtensions
    {
        /// <summary>
        /// The selected items of a list or data grid, the selected item of a tree or other
        /// selector as a one-item list, and an empty list for anything else, including null.
        /// </summary>
        public static IEnumerable GetSelectedItems(this ItemsControl itemsControl)
        {
            if (itemsControl is ListBox listBox) return listBox.SelectedItems;
            if (itemsControl is MultiSelector multiSelector) return multiSelector.SelectedItems;
            object selected = (itemsControl as TreeView)?.SelectedItem ?? (itemsControl as Selector)?.SelectedItem;
            return selected == null ? new object[0] : new[] { selected };
        }
    }
}
