/*
 * Code-behind for a view that lists remote files in a ListBox through a grouped, sorted and
 * searchable collection view. Files dropped from the shell are handed to the MainViewModel for
 * download, and selected remote files can be dragged out under their own data format. The mouse
 * and drag handlers share _startPoint and _isDragging: a press records the start point, a move
 * past the system drag distance starts an outgoing drag unless _isDragging blocks it, and release,
 * drop or drag leave clear it. The rest enables context-menu commands, toggles the date sort,
 * slides the device panel and applies the search filter.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using MiraTix.Manager;
using ElbeNor.Converters;
using ElbeNor.Model;
using ElbeNor.Utils.Helpers;
using ElbeNor.ViewModel;

namespace ElbeNor.Controls
{
    /// <summary>
    /// Interaction logic for RemoteDevice.xaml
    /// </summary>
    public partial class RemoteDevice
    {
        #region Fields

        /// <summary>
        /// Pointer position at the last press, in window coordinates; PreviewMouseMove measures
        /// movement from here to decide when a drag begins.
        /// </summary>
        private Point _startPoint;
        /// <summary>
        /// While true, no outgoing drag can start; it is set during an incoming drag, once a drag
        /// starts, or when the press hit no item or an InsertAddress item.
        /// </summary>
        private bool _isDragging;
        
        /// <summary>
        /// The view whose grouping, sort order and search filter shape what the list shows.
        /// </summary>
        private readonly ICollectionView _itemsFiltered;

        /// <summary>
        /// Search text read by FileFilter; registered with no default value.
        /// </summary>
        public static readonly DependencyProperty SearchPatternProperty = DependencyProperty.Register("SearchPattern", typeof (string), typeof (RemoteDevice), new UIPropertyMetadata());

        #endregion

        #region Properties

        public string SearchPattern
        {
            get { return (string)GetValue(SearchPatternProperty); }
            set { SetValue(SearchPatternProperty, value); }
        }

        #endregion

        #region Constructor

        public RemoteDevice()
        {
            InitializeComponent();
            _itemsFiltered = CollectionViewSource.GetDefaultView(remoteFiles.Items);
            // Groups by ExistsOnRemote, with the converter turning each group key into a display
            // name.
            _itemsFiltered.GroupDescriptions.Add(new PropertyGroupDescription("ExistsOnRemote", new GroupNameToFriendlyNameConverter()));
            // Sort keys apply in the order added, so ExistsOnRemote ranks first, then finalised
            // files before others, then date, task, address and report type.
            AddSort("ExistsOnRemote", ListSortDirection.Ascending);
            AddSort("IsFinalised", ListSortDirection.Descending);
            AddSort("Date", ListSortDirection.Ascending);
            AddSort("Task", ListSortDirection.Descending);
            AddSort("Address", ListSortDirection.Ascending);
            AddSort("ReportType", ListSortDirection.Ascending);
        }

        private void AddSort(string sortBy, ListSortDirection direction)
        {
            var sortDescription = new SortDescription(sortBy, direction);
            _itemsFiltered.SortDescriptions.Add(sortDescription);
            // Refreshing after each addition reapplies the whole sort at once.
            _itemsFiltered.Refresh();
        }

        #endregion

        #region Events Handling

        private void remoteFiles_Drop(object sender, DragEventArgs e)
        {
            _isDragging = false;
            try
            {
                // The finally block still marks the event handled on every early return, so it
                // does not travel further.
                if (DataContext == null)
                    return;

                // With autoConvert false, only data stored as a native file list is read; the
                // result is an array of paths.
                var datas = e.Data.GetData(DataFormats.FileDrop, false);
                if (!(datas is string[]))
                    return;
                var viewModel = DataContext as MainViewModel;
                // Dropped paths are downloaded with the default mobile property type.
                viewModel?.DownloadFiles((string[]) datas, MobilePropertyType.Default);
            }
            finally
            {
                e.Handled = true;
            }
        }

        private void remoteFiles_PreviewDragEnter(object sender, DragEventArgs e)
        {
            // Marking the incoming drag stops PreviewMouseMove from starting an outgoing drag
            // while it lasts; only file lists get a drop effect.
            _isDragging = true;
            e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop, false) ? DragDropEffects.All : DragDropEffects.None;
        }

        private void remoteFiles_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (_isDragging)
                return;

            var pos = e.GetPosition(null);
            var diff = _startPoint - pos;
            // A drag needs the left button held and movement past the system minimum on either
            // axis; if both minimums were 4 px, moving 3 across and 2 down would not start one.
            if (e.LeftButton != MouseButtonState.Pressed || (Math.Abs(diff.X) <= SystemParameters.MinimumHorizontalDragDistance && Math.Abs(diff.Y) <= SystemParameters.MinimumVerticalDragDistance))
                return;

            // Set before DoDragDrop, which blocks until the drag ends, so mouse moves during the
            // drag cannot start another.
            _isDragging = true;
            if (remoteFiles.SelectedItems.Count == 0)
            {
                _isDragging = false;
                return;
            }

            var effects = DragDropEffects.All;
            // A selection holding any invalid file or any file missing from the remote still
            // starts the drag, but allows no drop effect.
            if (remoteFiles.SelectedItems.Cast<RemoteFile>().Where(f => f.Task == RemoteFile.Tasks.InValid || !f.ExistsOnRemote).Any())
                effects = DragDropEffects.None;

            var dragSource = (FrameworkElement)sender;
            // The data carries the SelectedItems collection itself under the remote-file format.
            var data = new DataObject(RemoteFile.RemoteFileDataFormat, remoteFiles.SelectedItems);
            DragDrop.DoDragDrop(dragSource, data, effects);
        }

        private void remoteFiles_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _isDragging = false;
        }

        private void remoteFiles_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            _startPoint = e.GetPosition(null);

            // When the helper yields -1, the press is treated as outside any item and dragging is
            // blocked until the button is released.
            var index = ListboxItems.GetCurrentIndex(e.GetPosition, remoteFiles);
            if (index == -1)
            {
                _isDragging = true;
                return;
            }

            var item = remoteFiles.Items[index] as RemoteFile;

            // Pressing on a file whose task is InsertAddress also blocks dragging.
            if(item != null && (item.Task == RemoteFile.Tasks.InsertAddress))
                _isDragging = true;
        }

        private void remoteFiles_PreviewDragLeave(object sender, DragEventArgs e)
        {
            _isDragging = false;
        }

        private void remoteFiles_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            if (e.Action == DragAction.Cancel)
                return;

            // Unless the user cancels, the drag is stopped as soon as any selected file has a task
            // other than Nothing or Failed, the files that a retrieve takes.
            if (remoteFiles.SelectedItems.OfType<RemoteFile>().FirstOrDefault(rf => rf.Task != RemoteFile.Tasks.Nothing && rf.Task != RemoteFile.Tasks.Failed) != null)
                e.Action = DragAction.Cancel;
        }

        private void remoteFiles_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Reset first, then relax or tighten the menu; the rules only ever disable. No
            // selection disables everything. Any file not on the remote, or with a task other than
            // Nothing/Failed (the files that a retrieve takes), disables Overwrite and SaveAs. Any file created on the device also
            // disables Overwrite. Remove stays enabled whenever something is selected.
            Overwrite.IsEnabled = false;
            SaveAs.IsEnabled = false;
            Remove.IsEnabled = false;

            if (remoteFiles.SelectedItems.Count == 0)
                return;

            Overwrite.IsEnabled = true;
            SaveAs.IsEnabled = true;
            Remove.IsEnabled = true;

            // Copied to an array once so the three checks below scan the same snapshot.
            var items = remoteFiles.SelectedItems.OfType<RemoteFile>().ToArray();
            if (items.FirstOrDefault(rf => !rf.ExistsOnRemote) != null)
            {
                Overwrite.IsEnabled = false;
                SaveAs.IsEnabled = false;
            }
            if (items.FirstOrDefault(rf => rf.Task != RemoteFile.Tasks.Nothing && rf.Task != RemoteFile.Tasks.Failed) != null)
            {
                Overwrite.IsEnabled = false;
                SaveAs.IsEnabled = false;
            }
            if(items.FirstOrDefault(rf => rf.IsCreatedOnDevice) != null)
            {
                Overwrite.IsEnabled = false;
            }
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as MainViewModel;
            viewModel?.Execute_RemoveClick();
        }

        private void SaveAs_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as MainViewModel;
            // SaveAs passes true to the view model, where Overwrite passes nothing.
            viewModel?.Execute_SaveAsClick(true);
        }

        private void Overwrite_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as MainViewModel;
            viewModel?.Execute_OverwriteClick();
        }

        private void sortDate_Click(object sender, RoutedEventArgs e)
        {
            var header = "Sort by Date ";
            // The new direction is the opposite of whatever sort sits first. The first click finds
            // the ExistsOnRemote ascending sort and adds Date descending; the next click finds
            // Date descending and picks ascending.
            var sortDescription = new SortDescription("Date", _itemsFiltered.SortDescriptions[0].Direction == ListSortDirection.Descending ? ListSortDirection.Ascending : ListSortDirection.Descending);
            // The header names the direction that a further click will switch to.
            header += sortDescription.Direction == ListSortDirection.Ascending ? "Decending" : "Acending";
            var menuItem = sender as MenuItem;
            if (menuItem != null)
                menuItem.Header = header;

            // Replacing entry 0 makes Date the highest-priority key; after the first click the
            // ExistsOnRemote sort from the constructor is gone.
            _itemsFiltered.SortDescriptions.RemoveAt(0);
            _itemsFiltered.SortDescriptions.Insert(0, sortDescription);
            _itemsFiltered.Refresh();
        }

        private void showDevices_Click(object sender, RoutedEventArgs e)
        {
            ShowHideDevices();
        }

        private void ShowHideDevices()
        {
            // The panel counts as shown only when its Opacity is exactly 1; any other value,
            // including mid-animation, takes the show branch.
            if (gDevices.Opacity == 1)
            {
                PlaySlideAnimation("slideUp", gDevices);
                PlaySlideAnimation("slideDown", remoteFiles);
                // Turning off hit-testing keeps the hidden panel from catching clicks meant for
                // the list.
                gDevices.IsHitTestVisible = false;
            }
            else
            {
                PlaySlideAnimation("slideUp", remoteFiles);
                PlaySlideAnimation("slideDown", gDevices);
                gDevices.IsHitTestVisible = true;
            }
        }
        
        /// <summary>
        /// Finds a Storyboard resource by key and points it at the given element before starting
        /// it, so one storyboard serves both the list and the panel. A missing resource does
        /// nothing, and an error from Begin is shown in a message box.
        /// </summary>
        private void PlaySlideAnimation(string name, DependencyObject target)
        {
            var story = Resources[name] as Storyboard;
            if(story == null)
                return;
            Storyboard.SetTarget(story, target);
            try
            {
                story.Begin();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }


        #endregion

        private void devices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selecting a device toggles the panel whatever its state; clearing the selection
            // toggles it only when its Opacity is not 0.
            if (e.AddedItems.Count > 0)
            {
                ShowHideDevices();
            }
            else
            {
                if (gDevices.Opacity == 0)
                    return;

                ShowHideDevices();
            }
        }

        private void remoteFiles_Loaded(object sender, RoutedEventArgs e)
        {
            var iList = ((ListBox) sender).Items as INotifyCollectionChanged;
            if (iList == null)
                return;

            // Loaded subscribes and Unloaded unsubscribes, so reloading the control keeps a single
            // subscription.
            iList.CollectionChanged += incc_CollectionChanged;
        }

        private void remoteFiles_Unloaded(object sender, RoutedEventArgs e)
        {
            var iList = ((ListBox)sender).Items as INotifyCollectionChanged;
            if (iList == null)
                return;

            iList.CollectionChanged -= incc_CollectionChanged;
        }

        void incc_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action != NotifyCollectionChangedAction.Add)
                return;

            // Only the first added item is checked, even when one change adds several.
            var obj = e.NewItems[0] as RemoteFile;
            if (obj == null)
                return;
            
            if(!obj.IsSelected)
                return;

            // A newly added selected file is scrolled into view only when at most one item is
            // selected.
            if(remoteFiles.SelectedItems.Count < 2)
                remoteFiles.ScrollIntoView(obj);
        }

        private void search_TextChanged(object sender, TextChangedEventArgs e)
        {
            RefreshFilter();
        }

        /// <summary>
        /// Blank patterns keep every item. Otherwise the trimmed, lower-cased pattern must appear
        /// in the address or local path: " Main " matches an address of "12 main st". Items that
        /// are not RemoteFile are hidden.
        /// </summary>
        private bool FileFilter(object item)
        {
            if (string.IsNullOrWhiteSpace(SearchPattern))
                return true;
            var lowerCaseSearchPattern = SearchPattern.Trim().ToLower();

            if (string.IsNullOrWhiteSpace(lowerCaseSearchPattern))
                return true;

            var file = item as RemoteFile;
            if (file == null)
                return false;

            // With an active pattern, each file tested is deselected, whether or not it matches.
            file.IsSelected = false;

            return file.Address.ToLower().Contains(lowerCaseSearchPattern)
                   || file.LocalPCFilePath.ToLower().Contains(lowerCaseSearchPattern);
        }

        private void RefreshFilter()
        {
            // The filter is reassigned and the view refreshed on each search change, so the
            // pattern is read again every time.
            _itemsFiltered.Filter = FileFilter;
            _itemsFiltered.Refresh();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Empties the pattern; FileFilter treats it as match-all the next time the filter
            // runs.
            SearchPattern = string.Empty;
        }

        private void remoteFiles_SourceUpdated(object sender, DataTransferEventArgs e)
        {
        }
    }
}
