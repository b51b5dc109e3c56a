/*
 * Adds two bool behaviors to a TextBox. SelectAllOnGotFocus selects the whole text each time the
 * box gets focus, and HasFocusWhenVisble moves focus into the box each time it becomes visible.
 * Each change callback adds or removes a static handler, so one handler serves every TextBox and
 * the sender tells which box fired.
 */
using System.Windows;
using System.Windows.Controls;

namespace MiteNor.WPF.AttachedProperties
{
   public class TextBoxDefaults
   {

      public static readonly DependencyProperty SelectAllOnGotFocusProperty =
          DependencyProperty.RegisterAttached("SelectAllOnGotFocus", typeof(bool), typeof(TextBoxDefaults),
              new UIPropertyMetadata(false, (d, e) =>
              {
                 var control = d as TextBox;
                 if (control == null) return;
                 // The handler is added only on a change from false to true, and any other change
                 // removes it. Removing a delegate that is not subscribed does nothing.
                 if ((bool)e.NewValue && !((bool)e.OldValue))
                    control.GotFocus += TextBoxDefaults_GotFocus;
                 else
                    control.GotFocus -= TextBoxDefaults_GotFocus ;
              }));

      private static void TextBoxDefaults_GotFocus(object sender, RoutedEventArgs e)
      {
         var control = sender as TextBox;
         if (control == null) return;
         control.SelectAll();
      }

      public static bool GetSelectAllOnGotFocus(DependencyObject obj)
      {
         return (bool)obj.GetValue(SelectAllOnGotFocusProperty);
      }

      public static void SetSelectAllOnGotFocus(DependencyObject obj, bool value)
      {
         obj.SetValue(SelectAllOnGotFocusProperty, value);
      }


      public static readonly DependencyProperty HasFocusWhenVisbleProperty =
          DependencyProperty.RegisterAttached("HasFocusWhenVisble", typeof(bool), typeof(TextBoxDefaults),
              new UIPropertyMetadata(false, (d, e) =>
              {
                 var control = d as TextBox;
                 if (control == null) return;
                 // Focusable is checked only when the property changes, so a box that becomes
                 // focusable later gets no handler.
                 if (!control.Focusable) return;
                 // Unlike SelectAllOnGotFocus, removal happens only when the new value is false.
                 if (!((bool)e.OldValue) && (bool)e.NewValue)
                    control.IsVisibleChanged += TextBoxDefaults_IsVisibleChanged;
                 else if (!((bool)e.NewValue))
                    control.IsVisibleChanged -= TextBoxDefaults_IsVisibleChanged;
              }));

      private static void TextBoxDefaults_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
      {
         // Focus is requested only when the box turns visible, not when it is hidden.
         if ((bool)e.NewValue == true)
            (sender as TextBox).Focus();
      }

      public static bool GetHasFocusWhenVisble(DependencyObject obj)
      {
         return (bool)obj.GetValue(HasFocusWhenVisbleProperty);
      }
      public static void SetHasFocusWhenVisble(DependencyObject obj, bool value)
      {
         obj.SetValue(HasFocusWhenVisbleProperty, value);
      }
   }
}
