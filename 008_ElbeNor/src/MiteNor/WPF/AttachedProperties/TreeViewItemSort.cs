/*
 * Sorts the child items of a TreeViewItem by a named property. Setting SortBy replaces the sort on
 * the item's Items collection with one ascending sort on that property name. Setting it to null
 * leaves the items unsorted.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace MiteNor.WPF.AttachedProperties
{
  public class TreeViewItemSort
  {
      public static readonly DependencyProperty SortByProperty = DependencyProperty.RegisterAttached("SortBy", typeof(string), typeof(TreeViewItemSort),
                new UIPropertyMetadata(null,
                   (d, e) =>
                   {
                      var control = d as TreeViewItem;
                      if (control == null) return;
                      // Items is an ItemCollection, so the sort changes the displayed order and
                      // not the order of a bound source collection.
                      var view = control.Items;
                      if (view == null) return;

                      // Existing sort descriptions are always cleared. An ascending sort is added
                      // whenever the new value is not null.
                      view.SortDescriptions.Clear();
                      if (e.NewValue != null)
                         view.SortDescriptions.Add(new SortDescription(e.NewValue.ToString(), ListSortDirection.Ascending));
                   }));


      public static string GetSortBy(DependencyObject obj)
      {
         return (string)obj.GetValue(SortByProperty);
      }

      public static void SetSortBy(DependencyObject obj, string value)
      {
         obj.SetValue(SortByProperty, value);
      }
   }
}
