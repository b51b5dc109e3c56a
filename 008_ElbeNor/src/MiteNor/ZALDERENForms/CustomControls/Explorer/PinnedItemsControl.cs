/*
 * An ItemsControl that wraps every item in a new ContentControl, because no item, whatever its
 * type, is accepted as its own container.
 */
using System.Windows;
using System.Windows.Controls;

namespace MiteNor.ZALDERENForms.CustomControls.Explorer
{
    public class PinnedItemsControl : ItemsControl
    {
        public PinnedItemsControl()
            :base()
        { }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ContentControl();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return false;
        }
    }
}
