/*
 * Models one node of a file-explorer tree (a drive, directory, file, network share, remote
 * computer or NAT placeholder) and keeps its child nodes in step with disk. Drive and directory
 * nodes start with one placeholder child. Expanding or selecting a node calls LoadChildren, which
 * swaps the placeholder for an empty collection and starts FileSystemExplorerService, whose
 * AddItem, Loaded and OnError events feed AddSubItem, ChildrenLoaded and ErrorLoadingChildren.
 * After StartDirectoryMonitor, DirectoryMonitor callbacks add, update, rename and remove children
 * in sorted order. BeginEdit, CancelEdit and EndEdit snapshot, restore and commit a rename on
 * disk, and Dispose detaches the loader and the monitor.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using ElbeNor.Controls.Explorer.Comparer;
using ElbeNor.Properties;
using ElbeNor.Utils;
using ElbeNor.Utils.Extensions;
using ElneVo;
using MiteNor.ZALDERENForms.CustomControls.Explorer.IO;
using Microsoft.VisualBasic.FileIO;
using Microsoft.Windows.Controls;
using Ookii.Dialogs.Wpf;

#endregion

namespace MiteNor.ZALDERENForms.CustomControls.Explorer
{
    /// <summary>
    /// The loader field is set only by constructors that call InitFileExplorerService. Nodes built
    /// from a FileInfo or with the parameterless constructor have no loader, so LoadChildren does
    /// nothing for them.
    /// </summary>
    public class DirInfo : IDirInfo, INotifyPropertyChanged, IEditableObject, IComparable<DirInfo>, IDisposable
    {
        #region Members
        private FileSystemExplorerService _fileSystemExplorerService;
        private string _path;
        private string _name;
        public const string DirTypePropertyName = "DirType";
        private DirObjectType _dirType;
        
        public const string ChildrenPropertyName = "Children";
        private ObservableCollection<DirInfo> _children = new ObservableCollection<DirInfo>();
        public const string IsExpandedPropertyName = "IsExpanded";
        private bool _isExpanded;
        public const string DescriptionPropertyName = "Description";
        private string _description;
        public const string IsSelectedPropertyName = "IsSelected";
        private bool _isSelected;
        public const string IsMarkedCutPropertyName = "IsMarkedCut";
        private bool _isMarkedCut;
        public const string IsInEditModePropertyName = "IsInEditMode";
        private bool _isInEditMode;
        /// <summary>
        /// BeginEdit takes this snapshot, and CancelEdit copies it back. Rename reads the old name
        /// and path from it, and EndEdit sets it back to null.
        /// </summary>
        private DirInfo _cachedObject;
        /// <summary>
        /// Created only by StartDirectoryMonitor for directory and network share nodes; it is null
        /// otherwise and after StopDirectoryMonitor or Dispose.
        /// </summary>
        private DirectoryMonitor _dirMon;
        #endregion
        #region Public Properties
        public string Path
        {
            get { return _path; }
            set
            {
                // Trailing backslashes are dropped except on a drive root, so "C:\Data\" becomes
                // "C:\Data" while "C:\" stays as it is; null is stored unchanged. This keeps the
                // case-insensitive path lookups among children consistent.
                if (value != null && !value.EndsWith(@":\"))
                    value = value.TrimEnd('\\');
                _path = value;
            }
        }
        public string Root { get; set; }
        public long Size { get; set; }
        public DateTime DateModified { get; set; }
        /// <summary>
        /// For a drive root such as "C:\" GetDirectoryName returns null, so a drive node has no
        /// parent.
        /// </summary>
        public string Parent => System.IO.Path.GetDirectoryName(Path);

        public bool IsLoading { get; set; }
        public bool IsLoaded { get; set; }

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name == value) return;
                _name = value;
                this.NotifyPropertyChanged(nameof(Name));
            }
        }

        public DirObjectType DirType
        {
            get { return _dirType; }
            set
            {
                if (_dirType == value) return;
                _dirType = value;
                // The loader, when there is one, receives the new type too; nodes without a loader
                // only store it.
                if (_fileSystemExplorerService != null) _fileSystemExplorerService.Type = _dirType;
                this.NotifyPropertyChanged(DirTypePropertyName);
            }
        }
        public string Ext { get; set; } = string.Empty;
        public ObservableCollection<DirInfo> Children
        {
            get { return _children; }
            set
            {
                // Replacing the collection, as LoadChildren does, raises Children so listeners see
                // the new instance; setting the same instance again does nothing.
                if (ReferenceEquals(_children, value)) return;
                _children = value;
                this.NotifyPropertyChanged(ChildrenPropertyName);
            }
        }

        ICollection IDirInfo.Children => this.Children;

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded == value) return;
                _isExpanded = value;
                this.NotifyPropertyChanged(IsExpandedPropertyName);
                // The change is announced before loading starts. LoadChildren itself returns at
                // once for a node that is loaded, loading, a file or a placeholder.
                if (this.IsExpanded) LoadChildren();
            }
        }
        public string Description
        {
            get { return _description; }
            set
            {
                if (_description == value) return;
                _description = value;
                this.NotifyPropertyChanged(DescriptionPropertyName);
            }
        }
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value) return;
                _isSelected = value;
                // Placeholder nodes record the value but neither load nor raise IsSelected.
                if (DirType == DirObjectType.NAT) return;

                if (_isSelected) LoadChildren();
                this.NotifyPropertyChanged(IsSelectedPropertyName);
            }
        }
        public bool IsMarkedCut
        {
            get { return _isMarkedCut; }
            set
            {
                if (_isMarkedCut == value) return;

                _isMarkedCut = value;

                this.NotifyPropertyChanged(IsMarkedCutPropertyName);
            }
        }

        public bool IsInEditMode
        {
            get { return _isInEditMode; }
            set
            {
                if (_isInEditMode == value)
                    return;
                _isInEditMode = value;
                this.NotifyPropertyChanged(IsInEditModePropertyName);
            }
        }

        #endregion
        #region Constructors
        /// <summary>
        /// Starts a node with one placeholder child and no loader. The DirectoryInfo and DriveInfo
        /// constructors chain to it, and BeginEdit uses it for its snapshot.
        /// </summary>
        public DirInfo()
        {
            this.Children = new ObservableCollection<DirInfo>();
            AddChildPlaceHolder();
        }
        /// <summary>
        /// Creates a named node with a loader but no placeholder child. AddChildPlaceHolder and the
        /// RemotePC branch of ConvertChildItem use it.
        /// </summary>
        public DirInfo(string directoryName)
        {
            this.Children = new ObservableCollection<DirInfo>();
            this.Name = directoryName;
            InitFileExplorerService();
        }

        /// <summary>
        /// Share nodes get a loader but no placeholder, so their Children stays empty until
        /// LoadChildren adds entries.
        /// </summary>
        public DirInfo(NetworkShare share)
        {
            _dirMon = null;
            this.Children = new ObservableCollection<DirInfo>();
            this.Name = share.Name;
            this.Root = share.Root;
            this.Path = share.Path;
            this.DirType = DirObjectType.NetworkShare;
            InitFileExplorerService();
        }

        /// <summary>
        /// Points a new DirectoryMonitor at this node's Path and routes its change and rename
        /// callbacks to the handlers in the Directory Monitor region.
        /// </summary>
        private void SetDirectoryMonitor()
        {
            _dirMon = new DirectoryMonitor();

            if (_dirMon == null) return;

            _dirMon.Path = this.Path;
            _dirMon.Filter = string.Empty;
            _dirMon.DirectoryChangedAction = new Action<FileSystemEventArgs>(this.CurrentDirectoryItemsChanged);
            _dirMon.RenamedAction = new Action<RenamedEventArgs>(this.CurrentDirectoryItemsRenamed);
        }
        public DirInfo(DirectoryInfo dir)
            : this()
        {
            // The chained constructor already added a placeholder. Replacing the collection here
            // and adding one again still leaves exactly one placeholder child.
            this.Children = new ObservableCollection<DirInfo>();
            this.Name = dir.Name;
            this.Root = dir.Root.Name;
            this.Path = dir.FullName;
            this.DateModified = dir.LastWriteTime;
            this.DirType = DirObjectType.Directory;
            AddChildPlaceHolder();
            InitFileExplorerService();
        }

        /// <summary>
        /// File nodes get no loader and no placeholder. Ext is lower-cased, so a file "Report.TXT"
        /// gets Ext ".txt".
        /// </summary>
        public DirInfo(FileInfo fileobj)
        {
            _dirMon = null;
            this.Children = new ObservableCollection<DirInfo>();
            this.Name = fileobj.Name;
            this.Path = fileobj.FullName; 
            this.Root = System.IO.Path.GetPathRoot(fileobj.FullName); 
            this.DirType = DirObjectType.File;
            this.Size = fileobj.Length;
            this.Ext = fileobj.Extension.ToLower();
            this.DateModified = fileobj.LastWriteTime;
        }

        public DirInfo(DriveInfo driveobj)
            : this()
        {
            _dirMon = null;
            this.Children = new ObservableCollection<DirInfo>();
            // DriveInfo.Name ends with a separator, e.g. "C:\", so the display name becomes "C:"
            // while Path and Root keep "C:\", which the Path setter leaves alone.
            this.Name = driveobj.Name.TrimEnd('\\');
            this.Path = driveobj.Name;
            this.Root = driveobj.Name;
            Size = driveobj.TotalSize;
            DirType = DirObjectType.DiskDrive;
            AddChildPlaceHolder();
            InitFileExplorerService();
        }

        #endregion
        #region Private Methods
        /// <summary>
        /// Creates this node's loader and subscribes the three handlers; dispose removes the same
        /// three subscriptions.
        /// </summary>
        private void InitFileExplorerService()
        {
            _fileSystemExplorerService = new FileSystemExplorerService(this);
            _fileSystemExplorerService.OnError += this.ErrorLoadingChildren;
            _fileSystemExplorerService.AddItem += this.AddSubItem;
            _fileSystemExplorerService.Loaded += this.ChildrenLoaded;
        }

        private void AddChildPlaceHolder()
        {
            // The placeholder is a NAT node. LoadChildren and ChildrenLoaded recognise it by that
            // type, not by its name.
            this.Children.Add(new DirInfo("TempDir") { DirType = DirObjectType.NAT });
        }
        private void AddSubItem(object childItem, DirObjectType childType)
        {
            if (childItem == null) return;
            DirInfo innerSubItem = ConvertChildItem(childItem, childType);
            if (innerSubItem == null) return;
            // Duplicates are found by case-insensitive path before marshalling, so an item whose
            // path is already among the children is dropped, as is any type ConvertChildItem maps
            // to null.
            DirInfo itemAlreadyFound = Children.FirstOrDefault(x => x.Path.Equals(innerSubItem.Path,StringComparison.CurrentCultureIgnoreCase));
            if (itemAlreadyFound != null) return;
            // Invoke blocks the calling thread until the dispatcher thread has added the item, so
            // the collection and its CollectionChanged events change on that thread.
            Application.Current.Dispatcher.Invoke(new Action(() => this.Children.Add(innerSubItem)), DispatcherPriority.Normal);
        }

        private DirInfo ConvertChildItem(object childItem, DirObjectType childItemType)
        {
            DirInfo innerSubItem = null;
            // The runtime type of childItem must match childItemType; a mismatch throws
            // InvalidCastException at the cast.
            switch (childItemType)
            {
                case DirObjectType.DiskDrive:
                    innerSubItem = new DirInfo((DriveInfo)childItem);
                    break;
                case DirObjectType.Directory:
                    innerSubItem = new DirInfo((DirectoryInfo)childItem);
                    break;
                case DirObjectType.File:
                    innerSubItem = new DirInfo((FileInfo)childItem);
                    break;
                case DirObjectType.RemotePC:
                {
                    var subItem = childItem as string;
                    // A remote PC arrives as a string: for "\\host" the name becomes "host" and
                    // Path keeps "\\host". A non-string value leaves the result null.
                    if (subItem != null) innerSubItem = new DirInfo(subItem.TrimStart('\\')) {DirType = childItemType, Path = subItem};
                    break;
                }
                case DirObjectType.NetworkShare:
                    innerSubItem = new DirInfo((NetworkShare)childItem);
                    break;
                // These types yield null, which AddSubItem ignores.
                case DirObjectType.NAT:
                case DirObjectType.MyComputer:
                case DirObjectType.Network:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(childItemType), childItemType, null);
            }
            return innerSubItem;
        }

        private void ChildrenLoaded()
        {
            // The flags are set before the dispatcher work, so a LoadChildren call made right
            // after this event returns early as already loaded.
            this.IsLoaded = true;
            this.IsLoading = false;
            if (this.Children.IsNullOrEmpty()) return;
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // A lone placeholder left in the collection is removed, so the node ends with no
                // children rather than a placeholder.
                if (this.Children.Count == 1 && this.Children[0].DirType == DirObjectType.NAT)
                    this.Children.Clear();
            }));
        }
        private void ErrorLoadingChildren(Exception error, object userData)
        {
            var me = error as ManagementException;
            // Only access-denied failures go on: a ManagementException with AccessDenied status or
            // an UnauthorizedAccessException. Any other error is dropped here without notice.
            if (me == null || me.ErrorCode != ManagementStatus.AccessDenied)
            {
                if (!(error is UnauthorizedAccessException)) return;
            }

            // No credential prompt is shown when userData matches the My_Computer_String resource,
            // compared case-insensitively.
            if (Resources.My_Computer_String.Equals(userData.ToString(), StringComparison.CurrentCultureIgnoreCase))
                return;
            // BeginInvoke queues the dialog on the dispatcher and returns at once, so whoever
            // raised OnError does not wait for the user.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                using (var dialog = new CredentialDialog())
                {
                    dialog.ShowSaveCheckBox = true;
                    dialog.Target = userData.ToString();
                    dialog.MainInstruction = "Enter Network Password";
                    dialog.ShowUIForSavedCredentials = true;
                    dialog.UseApplicationInstanceCredentialCache = true;
                    dialog.WindowTitle = "Credentials Required";
                    dialog.Content = string.Format("Enter your password to connect to: {0}", dialog.Target);
                    // Cancelling the dialog leaves the node as it is, with no retry.
                    if (!dialog.ShowDialog()) return;

                    // The credential is stored under "[AllServers]" and under the target only
                    // when the user ticks save; otherwise it is kept for this run under the target.
                    if (dialog.IsSaveChecked) CredentialDialog.StoreCredential("[AllServers]", dialog.Credentials);
                    if (dialog.IsSaveChecked) CredentialDialog.StoreCredential(dialog.Target, dialog.Credentials);
                    else dialog.ConfirmCredentials(true);
                    // IsLoaded is cleared so that LoadChildren retries with the credentials just
                    // entered instead of returning early.
                    this.IsLoaded = false;
                    LoadChildren();
                }
            }));
        }
        #endregion
        #region Public Methods
        public void SetChildrenSelectedToFalse()
        {
            if (this.Children == null) return;
            // The selected children are copied to a list first, so the loop does not enumerate the
            // live collection while each change is raised.
            var selectedItemsInChildren = Children.Where(d => d.IsSelected).ToList();
            foreach (DirInfo child in selectedItemsInChildren)
                child.IsSelected = false;
        }
        public void LoadChildren()
        {
            // do not proceed if already loaded or it is a file
            if (this.IsLoaded || this.IsLoading) return;
            // The loaded and loading flags make repeat calls return early. ClearChildren resets
            // both flags to allow a reload.
            if (this.DirType == DirObjectType.File || this.DirType == DirObjectType.NAT || _fileSystemExplorerService == null) return;

            // A collection led by a placeholder is discarded by installing a fresh one. A
            // collection whose first item is a real child is kept, and AddSubItem then skips paths
            // already present.
            if (this.Children.IsNullOrEmpty() || this.Children.First().DirType == DirObjectType.NAT)
            {
                this.Children = new ObservableCollection<DirInfo>();
            }
            this.IsLoaded = false;
            this.IsLoading = true;
            // Clears any cancel request left by CancelLoading before the new load starts.
            _fileSystemExplorerService.CancelLoading = false;

            // fill in the children folders
            _fileSystemExplorerService.LoadSubItemsAsync();
        }
        public void SetDescriptionFromZALDERENFormAsync()
        {
            // The form type is looked up on a thread-pool thread, so Description and its change
            // notification are set from that thread, not the dispatcher thread.
            ThreadPool.QueueUserWorkItem(o =>
            {
                var formType = ZALDERENFileManager.GetFormType(Path);
                Description = formType;
            });

        }
        public void ClearChildren()
        {
            // Unlike the constructors, this leaves no placeholder. The next LoadChildren sees an
            // empty collection and loads into a new one.
            this.Children?.Clear();
            this.IsLoaded = false;
            this.IsLoading = false;
        }
        public void CancelLoading()
        {
            // Only sets the loader's cancel flag; IsLoading is not changed here.
            if (this.IsLoading) _fileSystemExplorerService.CancelLoading = true;
        }
        public void BeginEdit()
        {
            // Only files and directories can be renamed. For any other node the edit is refused,
            // and any earlier snapshot is copied back.
            if (DirType != DirObjectType.File && DirType != DirObjectType.Directory)
            {
                CancelEdit();
                return;
            }
            // The snapshot is what CancelEdit and Rename restore from.
            _cachedObject = new DirInfo { DateModified = DateModified, DirType = DirType, Ext = Ext, Path = Path, Name = Name, Size = Size };
            IsInEditMode = true;
        }
        public void CancelEdit()
        {
            // The snapshot is not cleared here. After it is restored, a later EndEdit finds equal
            // names and renames nothing.
            if (_cachedObject != null)
            {
                Name = _cachedObject.Name;
                Path = _cachedObject.Path;
                DirType = _cachedObject.DirType;
                Ext = _cachedObject.Ext;
                Size = _cachedObject.Size;
                DateModified = _cachedObject.DateModified;
            }
            IsInEditMode = false;
        }
        public void EndEdit()
        {
            // The comparison ignores case, so changing only letter case, e.g. "report" to
            // "Report", keeps the new Name but renames nothing on disk. Rename runs before the
            // snapshot is cleared because it reads the old path from it.
            if (_cachedObject != null)
                if (string.Compare(_cachedObject.Name, Name, StringComparison.OrdinalIgnoreCase) != 0)
                    Rename();
            _cachedObject = null;
            IsInEditMode = false;
        }
        private void Rename()
        {
            try
            {
                // A blank or whitespace name is rejected by restoring the old one.
                if (string.IsNullOrWhiteSpace(Name))
                {
                    Name = _cachedObject.Name;
                    return;
                }
                // Computed before the switch, but used only to rebuild Path in the default case.
                var parentPath = FileSystem.GetParentPath(Path);
                switch (DirType)
                {
                    case DirObjectType.File:
                        // The extension is forced back on. With Ext ".txt", "notes" becomes
                        // "notes.txt" and "notes.doc" becomes "notes.doc.txt", while "NOTES.TXT"
                        // is left as it is.
                        if (string.Compare(System.IO.Path.GetExtension(Name), Ext, StringComparison.OrdinalIgnoreCase) != 0)
                            Name = Name + Ext;
                        // Visual Basic's FileSystem.RenameFile takes the old full path and a new
                        // name without any directory part.
                        FileSystem.RenameFile(_cachedObject.Path, Name);
                        break;
                    case DirObjectType.Directory:
                        FileSystem.RenameDirectory(_cachedObject.Path, Name);
                        break;
                    // Other types are not renamed: the old name is restored and Path is rebuilt
                    // from the parent folder and that name.
                    default:
                        Name = _cachedObject.Name;
                        if (parentPath != null) Path = System.IO.Path.Combine(parentPath, Name);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any failure from the rename, such as a name already in use, is shown to the user
                // and the old name is put back.
                Microsoft.Windows.Controls.MessageBox.Show(ex.Message, @"Could not Rename", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                Name = _cachedObject.Name;
            }

        }
        #endregion
        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Handlers run synchronously on the calling thread, and an exception from a handler
        /// reaches the caller.
        /// </summary>
        public void NotifyPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Same as NotifyPropertyChanged, except that an exception thrown by a handler is logged
        /// and swallowed.
        /// </summary>
        public void TryNotifyPropertyChanged(string propertyName)
        {
            try
            {
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
            catch (Exception ex)
            {
                DebugLogger.Logger.Append(ex);
            }
        }

        #endregion
        #region Directory Monitor
        private void CurrentDirectoryItemsRenamed(RenamedEventArgs e)
        {
            // A rename is not edited in place: the old child is dropped and a new node for the new
            // path is inserted at its sorted position.
            if (e.ChangeType != WatcherChangeTypes.Renamed) return;
            var isDirectory = FileSystemWrapper.IsDirectory(e.FullPath);
            // If the new path exists as neither a directory nor a file, the event is ignored.
            if (!isDirectory && !File.Exists(e.FullPath)) return;
            var renamedExisting = Children.FirstOrDefault(d =>
                string.Compare(d.Path, e.OldFullPath, StringComparison.OrdinalIgnoreCase) == 0);
            // A rename whose old path is not among the current children is ignored.
            if (renamedExisting == null) return;
            var newDirInfo = isDirectory ? new DirInfo(new DirectoryInfo(e.FullPath)) : new DirInfo(new FileInfo(e.FullPath));
            Children.Remove(renamedExisting);
            InsertChild(newDirInfo);
        }
        private void CurrentDirectoryItemsChanged(FileSystemEventArgs e)
        {
            var existing = Children.FirstOrDefault(d => string.Compare(d.Path, e.FullPath, StringComparison.OrdinalIgnoreCase) == 0);
            if (existing == null)
            {
                // An unknown path is added only on a Created event; changes to items that were
                // never listed are ignored.
                if (e.ChangeType != WatcherChangeTypes.Created) return;
                DirInfo newDirInfo;
                if (FileSystemWrapper.IsDirectory(e.FullPath)) newDirInfo = new DirInfo(new DirectoryInfo(e.FullPath));
                else
                {
                    // Files ending in .lcknfo or .lck are never added.
                    if (e.FullPath.EndsWith(".lcknfo", StringComparison.CurrentCultureIgnoreCase)
                        || e.FullPath.EndsWith(".lck", StringComparison.CurrentCultureIgnoreCase)) return;
                    var fileInfo = new FileInfo(e.FullPath);
                    // The file may already be gone when the event is handled, in which case
                    // nothing is added.
                    if (!fileInfo.Exists) return;
                    newDirInfo = new DirInfo(fileInfo);
                }
                InsertChild(newDirInfo);
            }
            else
            {
                // For a listed item, any event other than Deleted refreshes a file's date and size
                // from disk; directories are left unchanged.
                if (e.ChangeType != WatcherChangeTypes.Deleted)
                {
                    if (existing.DirType != DirObjectType.File) return;
                    var fileInfo = new FileInfo(e.FullPath);
                    if (fileInfo.Exists) existing.DateModified = fileInfo.LastWriteTime;
                    if (fileInfo.Exists) existing.Size = fileInfo.Length;
                }
                else
                {
                    if (e.ChangeType != WatcherChangeTypes.Deleted)
                        return;
                    Children.Remove(existing);
                }
            }
        }

        private void InsertChild(DirInfo dirInfo)
        {
            // The complement turns the BinarySearch result into an insertion index. If the
            // comparer ranks a new D between C and E in children A, C, E, BinarySearch returns ~2
            // = -3 and idx is 2. An empty list gives ~0 = -1 and idx 0. An equal item found at r
            // gives a negative idx, so nothing is inserted. Children must already be sorted by
            // DirInfoComparer.
            var idx = ~DeterminInsertIndex(dirInfo, Children);
            if (idx > Children.Count | idx < 0) return;
            Children.Insert(idx,dirInfo);
        }

        public void StartDirectoryMonitor()
        {
            // Only directory and network share nodes are watched; other types get no monitor.
            if (DirType == DirObjectType.Directory || DirType == DirObjectType.NetworkShare)
                SetDirectoryMonitor();
        }

        public void StopDirectoryMonitor()
        {
            // Calling this when there is no monitor does nothing. Clearing the field lets
            // StartDirectoryMonitor create a new one.
            if (_dirMon == null) return;
            _dirMon.Dispose();
            _dirMon = null;
        }

        #endregion
        #region IDisposable
        public void Dispose()
        {
            dispose(true);
            // SuppressFinalize stops the finalizer from running dispose a second time.
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Sets the cancel flag and removes the three handlers so the loader no longer calls into
        /// this node, and clears the monitor's callbacks before disposing it. The fields are
        /// nulled, so a second call does nothing. The flag argument is not read, so the finalizer
        /// does the same work.
        /// </summary>
        private void dispose(bool isDisposable)
        {
            if (_fileSystemExplorerService != null)
            {
                _fileSystemExplorerService.CancelLoading = true;
                _fileSystemExplorerService.OnError -= this.ErrorLoadingChildren;
                _fileSystemExplorerService.Loaded -= this.ChildrenLoaded;
                _fileSystemExplorerService.AddItem -= this.AddSubItem;
                _fileSystemExplorerService = null;
            }
            if (_dirMon == null) return;
            _dirMon.DirectoryChangedAction = null;
            _dirMon.RenamedAction = null;
            _dirMon.Dispose();
            _dirMon = null;
        }
        #endregion
        
        public int CompareTo(DirInfo other)
        {
            // Orders by the hash code of Path, not alphabetically, and any node sorts after null.
            return other == null ? 1 : this.GetHashCode().CompareTo(other.GetHashCode());
        }
        public override string ToString() => this.Path;
        /// <summary>
        /// A non-blank Path hashes by the path string, which is case-sensitive, so "C:\A" and
        /// "c:\a" differ. A blank Path falls back to the object's identity hash.
        /// </summary>
        public override int GetHashCode() => !string.IsNullOrWhiteSpace(Path) ? Path.GetHashCode() : base.GetHashCode();
        /// <summary>
        /// Equality means equal hash codes, so two nodes with the same Path are Equals.
        /// </summary>
        public override bool Equals(object obj) => obj != null && GetHashCode().Equals(obj.GetHashCode());
        ~DirInfo() { dispose(false); }
        
        private static int DeterminInsertIndex(DirInfo dirInfo, IEnumerable<DirInfo> collection)
        {
            // Children is an ObservableCollection rather than a List, so it is copied into a new
            // list on every call before the search.
            var list = collection as List<DirInfo> ?? collection.ToList();
            return list.Any() ? list.BinarySearch(dirInfo, new DirInfoComparer()) : ~0;
        }
    }
}
