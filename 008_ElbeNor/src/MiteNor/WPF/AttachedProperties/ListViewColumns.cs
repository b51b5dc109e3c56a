/*
 * Stretches the auto-width columns of a ListView's GridView so the columns together fill the
 * ListView's width. Setting the attached Stretch property runs its coerce callback, which hooks
 * Loaded and SizeChanged, and both handlers call SetColumnWidths. That method gives the width not
 * used by fixed-width columns to the columns whose Width is not a non-negative number, split
 * evenly. It stores the list of stretched columns in the ListView's Tag on the first pass. Later
 * passes reuse that list, because the stretched columns have fixed widths by then.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace MiteNor.WPF.AttachedProperties
{
   public class ListViewColumns : DependencyObject
   {
      private ListView _parentListView;
      public static readonly DependencyProperty StretchProperty =
               DependencyProperty.RegisterAttached("Stretch", typeof(bool), typeof(ListViewColumns),
               new UIPropertyMetadata(true, null, OnCoerceStretch));

      public static bool GetStretch(DependencyObject obj)
      {
         return (bool)obj.GetValue(StretchProperty);
      }
      public static void SetStretch(DependencyObject obj, bool value)
      {
         obj.SetValue(StretchProperty, value);
      }
      /// <summary>
      /// The value comes back unchanged. The callback is used only to reach the ListView and
      /// subscribe to its events, and any other target throws ArgumentException.
      /// </summary>
      public static object OnCoerceStretch(DependencyObject source, object value)
      {
         var list = source as ListView;
         if ((source as ListView) == null)
         {
            throw new ArgumentException("This property may only be used on ListViews");
         }
         else
         {
            list.Loaded += new RoutedEventHandler(lv_Loaded);
            list.SizeChanged += new SizeChangedEventHandler(lv_SizeChanged);
            return value;
         }
      }
      static void lv_SizeChanged(object sender, SizeChangedEventArgs e)
      {
         var _parentListView = sender as ListView;
         // Size changes before loading are skipped, because the Loaded handler does the first
         // pass.
         if (_parentListView.IsLoaded)
            SetColumnWidths(_parentListView);
      }

      static void lv_Loaded(object sender, RoutedEventArgs e)
      {
         SetColumnWidths(sender as ListView);
      }
      static void SetColumnWidths(ListView listView)
      {
         // Tag is null on the first pass and holds the list of stretched columns from an earlier
         // pass after that.
         List<GridViewColumn> resizabledCols = listView.Tag as List<GridViewColumn>;
         double additionalSpaceTotal = 0;
         GridView gridView = listView.View as GridView;
         if (gridView != null)
         {
            if (resizabledCols == null)
            {
               resizabledCols = new List<GridViewColumn>();
               foreach (GridViewColumn c in gridView.Columns)
               {
                  double colWidth = c.Width;
                  // Written as a negation so that NaN, which WPF uses for an Auto width, also
                  // counts, since NaN >= 0 is false. Negative widths count too.
                  if (!(colWidth >= 0))
                  {
                     resizabledCols.Add(c);
                     //everything in here will be resized!
                  }
                  else
                  {
                     additionalSpaceTotal += c.ActualWidth;
                  }
               }
            }
            else
            {
               // With a cached list, every column outside it counts as fixed, even though the
               // cached columns now have numeric widths.
               foreach (GridViewColumn c in gridView.Columns)
               {
                  if (!resizabledCols.Contains(c))
                     additionalSpaceTotal += c.ActualWidth;
               }
            }

            foreach (GridViewColumn c in resizabledCols)
            {
               // Example: ActualWidth 500, fixed columns 100, two stretched columns gives (500 -
               // 100) / 2 = 200, so each is set to 196. Below 4 a column keeps its width, and an
               // empty list never divides.
               double newWidth = (listView.ActualWidth - additionalSpaceTotal) / resizabledCols.Count;
               if (newWidth >= 4)
                  c.Width = newWidth - 4;
            }
            listView.Tag = resizabledCols;
         }
      }
   }
}
