/*
 * Finds which item of an items control lies under a pointer. GetCurrentIndex walks the items in
 * order and fetches each generated container as a ListBoxItem. It passes that container to the
 * caller's delegate to get a point, and returns the first index whose bounds contain that point,
 * or -1 if none does.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MiteNor.ZALDERENForms.CustomControls.Explorer.Utils.Helpers
{
    public static class ListboxItems
    {
        public delegate Point GetPositionDelegate(IInputElement element);

        public static int GetCurrentIndex(GetPositionDelegate getPosition, ItemsControl parentContainer)
        {
            int index = -1;
            for (int i = 0; i < parentContainer.Items.Count; ++i)
            {
                var item = GetListViewItem(i, parentContainer);
                if (item != null && IsMouseOverTarget(item, getPosition))
                {
                    index = i;
                    break;
                }
            }
            return index;
        }

        private static ListBoxItem GetListViewItem(int index, ItemsControl parentContainer)
        {
            // Until the generator has finished producing containers, every lookup returns null, so
            // GetCurrentIndex yields -1.
            if (parentContainer.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                return null;

            // Containers that are not ListBoxItems also come back null and are skipped.
            return parentContainer.ItemContainerGenerator.ContainerFromIndex(index) as ListBoxItem;
        }

        private static bool IsMouseOverTarget(Visual target, GetPositionDelegate getPosition)
        {
            if (target == null)
                return false;
            // The delegate is given the item itself, so the point is expected relative to it,
            // which is the same space GetDescendantBounds uses.
            Rect bounds = VisualTreeHelper.GetDescendantBounds(target);
            Point mousePos = getPosition((IInputElement)target);
            return bounds.Contains(mousePos);
        }
    }
}
