/*
 * Extends the Blend data trigger so its condition is also evaluated once the attached element has
 * loaded, not only when the bound value changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

using Microsoft.Expression.Interactivity.Core;

namespace ElbeNor.Utils.Helpers
{
    public class OnLoadDataTrigger : Microsoft.Expression.Interactivity.Core.DataTrigger
    {
        protected override void OnAttached()
        {
            base.OnAttached();


            FrameworkElement frameworkElement = this.AssociatedObject as FrameworkElement;
            // Objects that are not FrameworkElements have no Loaded event, so for them the trigger
            // reacts only to binding changes.
            if (frameworkElement == null)
            {
                return;
            }
            
            frameworkElement.Loaded += new RoutedEventHandler(InvokeActionsOnLoad);
        }

        protected override void OnDetaching()
        {
            FrameworkElement frameworkElement = this.AssociatedObject as FrameworkElement;
            if (frameworkElement != null)
            {
                // A new delegate for the same instance and method compares equal, so this removes
                // the handler added in OnAttached.
                frameworkElement.Loaded -= new RoutedEventHandler(InvokeActionsOnLoad);
            }
            base.OnDetaching();
        }

        private void InvokeActionsOnLoad(object sender, RoutedEventArgs e)
        {
            EvaluateBindingChange(null);
        }
    }
}
