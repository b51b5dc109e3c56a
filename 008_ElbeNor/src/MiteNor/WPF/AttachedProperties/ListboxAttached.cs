/*
 * Runs a bound ICommand when a ListBox's selection changes, passing the ListBox's SelectedItems as
 * the parameter. Setting SelectionChanged adds a routed handler when the value goes from null to
 * non-null and removes it when the value goes back to null. The handler reads the command from the
 * property each time it fires, so replacing one command with another needs no new subscription.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace MiteNor.WPF.AttachedProperties
{
   public class ListboxAttached
   {

      #region SelectionChanged Attached Property
      public static readonly DependencyProperty SelectionChangedProperty =
          DependencyProperty.RegisterAttached("SelectionChanged", typeof(ICommand), typeof(ListboxAttached),
          new UIPropertyMetadata(null, OnSelectionChanged));
      public static ICommand GetSelectionChanged(DependencyObject obj)
      {
         return (ICommand)obj.GetValue(SelectionChangedProperty);
      }
      public static void SetSelectionChanged(DependencyObject obj, ICommand value)
      {
         obj.SetValue(SelectionChangedProperty, value);
      }
      /// <summary>
      /// Targets that are not a ListBox are ignored. A change from one non-null command to another
      /// adds or removes nothing.
      /// </summary>
      private static void OnSelectionChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
      {
         var control = sender as ListBox;
         if (control == null)
            return;
         if ((e.OldValue != null) && (e.NewValue == null))
         {
            control.RemoveHandler(ListBox.SelectionChangedEvent, new SelectionChangedEventHandler(control_SelectionChanged));
         }
         if ((e.OldValue == null) && (e.NewValue != null))
         {
            control.AddHandler(ListBox.SelectionChangedEvent, new SelectionChangedEventHandler(control_SelectionChanged));
         }
      }
      private static void control_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
      {
         // The command is read when the event fires, so the latest bound value is the one used.
         ICommand command = GetSelectionChanged(sender as DependencyObject);
         ListBox list = sender as ListBox;
         // Execute receives the live SelectedItems collection of the ListBox.
         if (list != null && command != null)
            command.Execute(list.SelectedItems);
      }
      /// <summary>
      /// Removes the handler through the CLR SelectionChanged event of any Selector, not through
      /// RemoveHandler.
      /// </summary>
      private static void DetachSelectionChanged(Selector control)
      {
         control.SelectionChanged -= new SelectionChangedEventHandler(control_SelectionChanged);
      }

      /// <summary>
      /// Adds the handler through the CLR SelectionChanged event of any Selector, not through
      /// AddHandler.
      /// </summary>
      private static void AttachSelectionChanged(Selector control)
      {
         control.SelectionChanged += new SelectionChangedEventHandler(control_SelectionChanged);
      }
      #endregion
   }
}
