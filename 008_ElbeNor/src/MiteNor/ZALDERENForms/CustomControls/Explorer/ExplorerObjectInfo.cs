/*
 * Takes a one-time snapshot of the sender for explorer commands: the element as Visual and, when
 * it is an ItemsControl, its selected items, its Items as an editable view and the first selected
 * item as TargetItem. For any other sender these three stay null. Handled is the only member
 * callers can set.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MiteNor.Utilities;
using System.Collections;
using System.ComponentModel;

namespace MiteNor.ZALDERENForms.CustomControls.Explorer
{
    public class ExplorerObjectInfo : IExplorerObjectInfo
    {
        public ExplorerObjectInfo(object sender)
        {
            Visual = sender as FrameworkElement;

            TargetItem = null;
            EditingItems = null;
            SelectedItems = null;

            var itemsControl = sender as ItemsControl;
            if (itemsControl == null) return;

            SelectedItems = itemsControl.GetSelectedItems();
            EditingItems = itemsControl.Items;

            var selectedItems = SelectedItems.OfType<object>().ToArray();
            if (selectedItems.Length != 0) TargetItem = selectedItems[0];
        }

        public FrameworkElement Visual { get; private set; }

        public object TargetItem { get; private set; }

        public IEnumerable SelectedItems { get; private set; }

        public IEditableCollectionView EditingItems { get; private set; }

        public bool Handled { get; set; }
    }
}
