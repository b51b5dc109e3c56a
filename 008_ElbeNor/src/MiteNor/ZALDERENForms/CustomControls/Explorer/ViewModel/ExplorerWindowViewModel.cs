/*
 * View model for a file-explorer window. It holds the current directory inside a DirectoryManager,
 * plus the selected item, the pinned items and a root list of Desktop, My Computer and Network.
 * The view calls its Execute_ and CanExecute_ methods. Navigation funnels into the
 * CurrentDirectory setter, either directly or through SetCurrenDirectoryFromPath, which turns a
 * path string into a DirInfo with DirInfoToStringConverter.ConvertBack. The setter updates the
 * manager, clears the icon converter's cache, stores the value and calls
 * SelectedFolderChangedAction. Pinning and unpinning edit PinnedItems and save them to the user
 * settings path.
 */
using MiraTix.Manager;
using ElbeNor.Controls.Explorer.Comparer;
using ElbeNor.Controls;
using ElbeNor.Utils;
using MiteNor.ZALDERENForms.CustomControls.Explorer.Converters;
using MiteNor.ZALDERENForms.CustomControls.Explorer.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using ViewModelSupport;

namespace MiteNor.ZALDERENForms.CustomControls.Explorer.ViewModel
{
    public class ExplorerWindowViewModel : ViewModelSupport.ViewModelBase, IDisposable
    {
        /// <summary>
        /// Callback supplied by the view; Dispose clears it.
        /// </summary>
        public Action CurrentItemsChangedAction { get; set; }
        public Action SelectedFolderChangedAction { get; set; }

        /// <summary>
        /// Unlike the two actions above, this one is stored through Get/Set. OnSelectedItemChanged
        /// invokes it whenever SelectedItem changes.
        /// </summary>
        public Action SelectedItemChangedAction
        {
            get { return Get(() => SelectedItemChangedAction); }
            set { Set(() => SelectedItemChangedAction, value); }
        }

        private void OnSelectedItemChanged()
        {
            SelectedItemChangedAction?.Invoke();
        }

        private void OnCurrentItemsChanged()
        {
            CurrentItemsChangedAction?.Invoke();
        }

        /// <summary>
        /// Holds the current directory; the CurrentDirectory property reads from and writes to it
        /// instead of a backing field.
        /// </summary>
        private readonly DirectoryManager _directoryManager = new DirectoryManager();

        public CustomContextMenu Menu { get; } = new CustomContextMenu();


        public ExplorerWindowViewModel()
        {
            Initialise();
        }

        private void Initialise()
        {
            // Root entries: the desktop folder, a My Computer node named after the resource
            // string, and a Network node whose name and path are the literal "Network".
            var Desktop     = new DirInfo(new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory)));
            var myComputer  = new DirInfo(ElbeNor.Properties.Resources.My_Computer_String);
            var Network     = new DirInfo("Network") { DirType = DirObjectType.Network, Path = "Network" };

            // This path is the same string that Execute_PreviousDirectory falls back to when it
            // returns to this node.
            myComputer.Path = ElbeNor.Properties.Resources.My_Computer_String;

            SystemDirectorySource = new ObservableCollection<DirInfo>
                                {
                                    Desktop, 
                                    myComputer,
                                    Network
                                };
        }

        public IList<DirInfo> SystemDirectorySource
        {
            get { return Get(() => SystemDirectorySource); }
            set { Set(() => SystemDirectorySource, value); }
        }
        
        public IList<PinnedItem> PinnedItems
        {
            get { return Get(() => PinnedItems); }
            set { Set(() => PinnedItems, value); }
        }

        [DependsUpon("CurrentDirectory")]
        public bool CanExecute_PreviousDirectory()
        {
            // With no directory there is nothing to go back from, and the My Computer and Network
            // roots have no parent to go to.
            if (CurrentDirectory == null)
                return false;
            var dirType = CurrentDirectory.DirType;
            return dirType != DirObjectType.MyComputer && dirType != DirObjectType.Network;
        }

        public void Execute_PreviousDirectory()
        {
            string previousPath;
            try
            {
                previousPath = CurrentDirectory.Parent;
                // Going up from a folder named "Desktop" (the enum name, compared ignoring case)
                // leads to My Computer, not to the desktop folder's real parent directory.
                if (CurrentDirectory.Name.Equals(Environment.SpecialFolder.Desktop.ToString(), StringComparison.CurrentCultureIgnoreCase))
                    previousPath = ElbeNor.Properties.Resources.My_Computer_String;
            }
            catch
            {
                // Any failure while reading Parent or Name, including a null CurrentDirectory,
                // also lands on My Computer.
                previousPath = ElbeNor.Properties.Resources.My_Computer_String;
            }
            SetCurrenDirectoryFromPath(previousPath);
        }

        public DirInfo CurrentDirectory
        {
            get { return _directoryManager.CurrentDirectory; }
            set
            {
                // A directory with the same path (ordinal compare) is ignored, so nothing reloads
                // and no callback runs. Null always passes this check and is applied, and Dispose
                // relies on that.
                if (value != null && (CurrentDirectory != null && string.CompareOrdinal(CurrentDirectory.Path, value.Path) == 0))
                    return;

                _directoryManager.SetDirectory(value);
                // Icons cached for the old folder are dropped before listeners see the new one.
                ClearCache();
                Set(() => CurrentDirectory, value);
                SelectedFolderChangedAction?.Invoke();
            }
        }

        public void ClearCache()
        {
            // Does nothing when the resource is missing or is not a FileToIconConverter.
            if (!(Application.Current.Resources["FileToIconConverter"] is FileToIconConverter
                iconConverter)) return;
            iconConverter.ClearInstanceCache();
        }

        /// <summary>
        /// Public way to navigate by path; it forwards to the converter-based helper below.
        /// </summary>
        public void SetCurrentDirectoryFromPath(string path)
        {
            SetCurrenDirectoryFromPath(path);
        }

        public IList<DirInfo> SelectedItems
        {
            get
            {
                // Returns null rather than an empty list when there is no directory or its
                // children aren't loaded.
                if (CurrentDirectory?.Children == null)
                    return null;

                // Builds a new list from the children's IsSelected flags on every read, so editing
                // the list doesn't change the selection.
                return CurrentDirectory.Children.Cast<DirInfo>().Where(d => d.IsSelected).ToList();
            }
        }

        public object SelectedItem
        {
            get { return Get(() => SelectedItem); }
            set
            {
                // Compared by reference before storing, so the callback fires only when a
                // different object is assigned.
                bool isSelectionChanged = SelectedItem != value;
                Set(() => SelectedItem, value);
                if(isSelectionChanged)
                    OnSelectedItemChanged();

                var dirInfo = SelectedItem as DirInfo;
                // A file with no description starts an async load on each assignment until
                // Description is set. Folders and files that already have a description are left
                // alone.
                if (dirInfo != null && dirInfo.Description == null && dirInfo.DirType == DirObjectType.File)
                {
                    dirInfo.SetDescriptionFromZALDERENFormAsync();
                }
            }
        }

        public void Execute_Open(object parameter)
        {
            var dirInfo = parameter as DirInfo;

            if (dirInfo == null)
                return;

            // Anything that is not a file is navigated into instead of being launched.
            if(dirInfo.DirType != DirObjectType.File)
            {
                CurrentDirectory = dirInfo;
                return;
            }
            try
            {
                // The comparison is case-sensitive, so ".LNK" is started as a plain file and its
                // target is not resolved.
                if (dirInfo.Ext.Equals(".lnk"))
                {
                    string target = ShortCutManager.GetShortcutTargetFile(dirInfo.Path);
                    // A target without an extension, such as C:\Data, is treated as a folder and
                    // opened here. A target such as C:\a.txt falls through, and the shortcut
                    // itself is started.
                    if (System.IO.Path.GetExtension(target) == string.Empty)
                    {
                        SetCurrenDirectoryFromPath(target);
                        return;
                    }
                }
                // Hands the path to the shell; the empty catch swallows failures here and in
                // resolving the shortcut.
                Process.Start(dirInfo.Path);
            }
            catch
            {
            }
        }

        private void SetCurrenDirectoryFromPath(string path)
        {
            var converter = new DirInfoToStringConverter();
            // ConvertBack, given this view model as its parameter, turns the path into a DirInfo.
            // Any other result becomes null, and the setter applies that null.
            var dirInfo = converter.ConvertBack(path, typeof(DirInfo), this, System.Globalization.CultureInfo.CurrentCulture) as DirInfo;
            CurrentDirectory = dirInfo;
        }

        public void Execute_SortByHeaderClicked(object parameter)
        {
            // Expects an object array holding the view's ListCollectionView and the clicked header
            // text; any other non-null argument makes this cast throw.
            var parameters = (object[])parameter;

            if (parameters == null || parameters.Length < 2)
                return;

            var allItems = parameters[0] as ListCollectionView;
            var columnHeader = parameters[1] as string;

            var listSortDirection = ListSortDirection.Ascending;
            // The new sort is descending only when the current comparer is a DirInfoSortComparer
            // sorting ascending. In every other case, whether there is no custom sort, a different
            // comparer or a descending sort, it goes back to ascending. Because the column is not
            // checked, clicking a new column right after an ascending sort starts it descending.
            var currentSortCustom = allItems?.CustomSort as DirInfoSortComparer;
            if (currentSortCustom != null)
                if (currentSortCustom.SortDirection == ListSortDirection.Ascending) listSortDirection = ListSortDirection.Descending;
            if (allItems != null)
                allItems.CustomSort = new DirInfoSortComparer(columnHeader, listSortDirection);
        }

        public void Execute_ListViewEditCommit(object parameter)
        {
            var listView = parameter as ItemsControl;

            if (listView == null)
                return;

            // ItemsControl.Items is an ItemCollection, which implements IEditableCollectionView.
            var collectionView = (IEditableCollectionView)listView.Items;

            if (!collectionView.IsEditingItem)
                return;

            // Taken before CommitEdit, because CurrentEditItem is cleared once the edit ends.
            var currentEditItem = collectionView.CurrentEditItem as DirInfo;

            collectionView.CommitEdit();
            // Runs 50 ms after the commit. It finds the edited entry among Children by the path
            // captured above, marks it selected and, for a ListBox, scrolls to it and selects it.
            DeferredAction.Create(() =>
                                      {
                                          var dirToSearch = CurrentDirectory.Children.FirstOrDefault(x => x.Path.Equals(currentEditItem.Path));
                                          if (dirToSearch == null)
                                              return;
                                          dirToSearch.IsSelected = true;

                                          var treeViewCast = listView as ListBox;
                                          if (treeViewCast == null)
                                              return;
                                          treeViewCast.ScrollIntoView(dirToSearch);
                                          treeViewCast.SelectedItem = dirToSearch;
                                      }).Defer(new TimeSpan(0, 0, 0, 0, 50));
        }

        /// <summary>
        /// Tree views share the list-view commit; since a TreeView is not a ListBox, the
        /// scroll-and-select step is skipped for it.
        /// </summary>
        public void Execute_TreeViewEditCommit(object parameter)
        {
            Execute_ListViewEditCommit(parameter);
        }

        public void Execute_PinItem(object parameter)
        {
            if(parameter == null) return;

            if (PinnedItems == null)
                return;

            // Built from the parameter's ToString. Duplicates are judged by PinnedItem's own
            // equality, and the list is saved only when an item was actually added.
            var favourite = new PinnedItem(parameter.ToString(), true);
            var items = PinnedItems;

            if (!items.Contains(favourite))
            {
                items.Add(favourite);
                PinnedItem.SaveFavouriteItems(PinnedItems, UserProfile.SingletonInstance.UserSettingsPath);
            }
        }

        public void Execute_UnpinItem(object parameter)
        {
            var favourite = parameter as PinnedItem;

            if (PinnedItems == null)
                return;

            // Items whose CanBeUnpinned is false stay pinned, and nothing is saved.
            if (favourite == null || !favourite.CanBeUnpinned)
                return;

            PinnedItems.Remove(favourite);
            PinnedItem.SaveFavouriteItems(PinnedItems, UserProfile.SingletonInstance.UserSettingsPath);
        }

        public void Execute_FavouriteClick(object parameter)
        {
            var fav = parameter as PinnedItem;
            if (fav != null)
                SetCurrenDirectoryFromPath(fav.Path);
        }

        /// <summary>
        /// Maps a drop format name to its command. Created on the first registration and set to
        /// null by Dispose.
        /// </summary>
        public Dictionary<string, ICommand> RegisteredDropFormatsListeners { get; private set; }

        public void RegisterToDropFormat(string dropFormat, ICommand action)
        {
            if (RegisteredDropFormatsListeners == null)
                RegisteredDropFormatsListeners = new Dictionary<string, ICommand>();

            // Registering a format again replaces its command instead of letting Add throw on the
            // duplicate key.
            if (RegisteredDropFormatsListeners.ContainsKey(dropFormat))
            {
                RegisteredDropFormatsListeners[dropFormat] = action;
                return;
            }
            RegisteredDropFormatsListeners.Add(dropFormat, action);
        }

        /// <summary>
        /// True only while Dispose(bool) runs, so a nested Dispose call during cleanup returns
        /// early. It is reset afterwards, so a later call runs the cleanup again.
        /// </summary>
        private bool _isDisposing;

        public void Dispose()
        {
            if (_isDisposing)
                return;
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool isDisposing)
        {
            if (!isDisposing)
                return;
            _isDisposing = true;

            // Null passes the setter's same-path check, so the manager update, the cache clear and
            // SelectedFolderChangedAction all run once more before the callbacks are cleared
            // below.
            CurrentDirectory = null;
            RegisteredDropFormatsListeners?.Clear();
            RegisteredDropFormatsListeners = null;
            SelectedFolderChangedAction = null;
            CurrentItemsChangedAction = null;
            _isDisposing = false;
        }
    }
}
