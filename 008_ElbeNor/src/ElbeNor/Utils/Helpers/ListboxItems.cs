using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ElbeNor.Utils.Helpers
{
    
    /// <summary>
    /// Helper class for ListboxItems
    /// </summary>
    public static class ListboxItems
    {

        /// <summary>
        /// Recieves the current index under the position of the mouse.
        /// </summary>
        /// <param name="getPosition">function that returns the position</param>
        /// <param name="parentContainer">The listbox/ItemsControl</param>
        /// <returns></returns>
        public static int GetCurrentIndex(GetPositionDelegate getPosition, ItemsControl parentContainer)
        {
            // Stays -1 when the mouse is over no item or containers are not generated yet.
            int index = -1;
            // The first item containing the point wins, so overlapping items resolve to the lower
            // index.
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


        /// <summary>
        /// returns the listboxitem from the listbox based on the index given
        /// </summary>
        /// <param name="index"></param>
        /// <param name="parentContainer"></param>
        /// <returns></returns>
        private static ListBoxItem GetListViewItem(int index, ItemsControl parentContainer)
        {

            // Until generation finishes, containers may be absent, so every item is skipped rather
            // than risk a null.
            if (parentContainer.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                return null;
            }

            // Only ListBoxItem containers are returned; a plain ItemsControl wraps items
            // otherwise, so nothing matches there.
            return parentContainer.ItemContainerGenerator.ContainerFromIndex(index) as ListBoxItem;
        }

        /// <summary>
        /// Returns whether the position lies within the bounds of the target
        /// </summary>
        /// <param name="target"></param>
        /// <param name="getPosition"></param>
        /// <returns></returns>
        private static bool IsMouseOverTarget(Visual target, GetPositionDelegate getPosition)
        {
            // Bounds and position share the item's own coordinates. A 200x20 item contains (5,10)
            // but not (5,25).
            Rect bounds = VisualTreeHelper.GetDescendantBounds(target);
            Point mousePos = getPosition((IInputElement)target);
            return bounds.Contains(mousePos);
        }


        /// <summary>
        /// Delegate for Getpositionfunction
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public delegate Point GetPositionDelegate(IInputElement element);
    }



}
