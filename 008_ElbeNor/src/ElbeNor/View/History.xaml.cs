/*
 * Window that lists history items through the default collection view of its list, so a search box
 * can filter them and they stay sorted newest first, then by file path. The items come from
 * HistoryManager's shared history once the window loads. A command, or a menu item acting on the
 * selection, opens a path through Process.Start, and dragging anywhere outside the list moves the
 * window.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using ElbeNor.Model;
using System;

namespace ElbeNor.View
{
    /// <summary>
    /// Interaction logic for History.xaml
    /// </summary>
    public partial class History : Window
    {
        /// <summary>
        /// View over the list's items; its filter and sort order are set once in the constructor,
        /// and it is refreshed on every search change.
        /// </summary>
        private ICollectionView _ItemsFiltered = null;

        public History()
        {
            InitializeComponent();

            _ItemsFiltered = CollectionViewSource.GetDefaultView(this.history.Items);

            this._ItemsFiltered.Filter = SearchFilter;

            this._ItemsFiltered.SortDescriptions.Add(new SortDescription("Date", ListSortDirection.Descending));
            this._ItemsFiltered.SortDescriptions.Add(new SortDescription("FilePath", ListSortDirection.Ascending));
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.history.ItemsSource = HistoryManager.Instance.History;
        }

        private void Closeform_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicks on the list select items instead of starting a window drag.
            if (e.Source is ListBox) return;
            DragMove();
        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.Open(e.Parameter as String);
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            HistoryItem selectedItem = this.history.SelectedItem as HistoryItem;
            if (selectedItem == null)
                return;

            this.Open(selectedItem.Directory);
        }

        /// <summary>
        /// Blank paths are ignored, and a failure to start the path is shown in a message box
        /// instead of propagating.
        /// </summary>
        private void Open(string path)
        {
            if (String.IsNullOrWhiteSpace(path))
                return;

            try
            {
                Process.Start(path);
            }
            catch (Exception ex)
            {
                Microsoft.Windows.Controls.MessageBox.Show(ex.Message);
            }
        }

        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            this._ItemsFiltered.Filter = SearchFilter;
            this._ItemsFiltered.Refresh();
        }

        /// <summary>
        /// A blank search keeps every item. Otherwise an item matches when its date text, file path
        /// or address contains the trimmed search text; for example, "log" matches a path
        /// "C:\Logs\a.txt".
        /// </summary>
        private bool SearchFilter(object item)
        {
            if (String.IsNullOrWhiteSpace(txtSearch.Text))
                return true;

            var search = txtSearch.Text.Trim();

            HistoryItem historyItem = item as HistoryItem;

            if (historyItem == null)
                return false;

            return containsText(historyItem.Date.ToString(), search) ||
                containsText(historyItem.FilePath, search) ||
                containsText(historyItem.Address, search);
        }

        private bool containsText(string source, string toCheck)
        {
            // Case-insensitive substring test using current-culture comparison rules.
            return source.IndexOf(toCheck, StringComparison.CurrentCultureIgnoreCase) != -1;
        }        
    }
}
