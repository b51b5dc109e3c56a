using System;
using System.IO;
using System.Linq;

using ElbeNor.Properties;

namespace ElbeNor.Utils
{
    /// <summary>
    /// Listens to Changes in a directory and uses the given delegate to execute once changes are noticed. 
    /// </summary>
    public class DirectoryMonitor : IDisposable
    {
        /// <summary>
        /// This function will be called once changes are made to the directory
        /// </summary>
        public Action<FileSystemEventArgs> DirectoryChangedAction { get; set; }

        /// <summary>
        /// This function will be called once a file/folder is renamed
        /// </summary>
        public Action<RenamedEventArgs> RenamedAction { get; set; }


        /// <summary>
        /// Use to set the Directory to listen to changes for
        /// </summary>
        public string Path
        {
            get
            {
                return _path;
            }
            set
            {
                // Setting the same path again returns here, so a watcher that is already running
                // is not restarted.
                if (Path == value)
                    return;
                _path = value;

                if (_dirWatcher == null)
                    return;

                // Events are switched off before the checks below, so a blank path or the My
                // Computer entry leaves the folder unwatched.
                _dirWatcher.EnableRaisingEvents = false;

                if (string.IsNullOrWhiteSpace(_path) || _path.Equals(Resources.My_Computer_String, StringComparison.CurrentCultureIgnoreCase))
                {
                    return;
                }
                try
                {
                    string folderPath = Path;

                    // The Desktop entry arrives as the enum name, so it is mapped to the real
                    // desktop folder before watching.
                    if (folderPath.Equals(Environment.SpecialFolder.Desktop.ToString(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        folderPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                    }
                    // A folder that does not exist makes these setters throw, and the empty catch
                    // then leaves watching off.
                    _dirWatcher.Path = folderPath;
                    _dirWatcher.IncludeSubdirectories = false;
                    _dirWatcher.EnableRaisingEvents = true;
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// The file extension to listen to.
        /// </summary>
        public string Filter
        {
            get
            {
                return _filter;
            }
            set
            {
                if (_filter == value)
                    return;
                _filter = value;
            }
        }


        #region IDisposable Support
        private string _path = string.Empty;
        private string _filter = string.Empty;
        private FileSystemWatcher _dirWatcher;


        /// <summary>
        /// Initializes the Directory monitter and *will not monitor until Path is given 
        /// </summary>
        public DirectoryMonitor()
        {
            if (_dirWatcher == null)
            {
                _dirWatcher = new System.IO.FileSystemWatcher();
            }
            _dirWatcher.IncludeSubdirectories = false;
            _dirWatcher.EnableRaisingEvents = false;
            _dirWatcher.Changed += _DirWatcher_Changed;
            _dirWatcher.Created += _DirWatcher_Created;
            _dirWatcher.Deleted += _DirWatcher_Deleted;
            _dirWatcher.Renamed += _DirWatcher_Renamed;
            _dirWatcher.Filter = Filter;

        }

        /// <summary>
        /// Renamed events go straight to the UI thread, without the folder and extension checks in
        /// OnDirectoryChanged.
        /// </summary>
        private void _DirWatcher_Renamed(object sender, RenamedEventArgs e)
        {
            if (RenamedAction != null)
            {
                App.UiInvoke(RenamedAction, e);
            }
        }

        private void _DirWatcher_Deleted(object sender, FileSystemEventArgs e)
        {
            OnDirectoryChanged(sender, e);
        }

        private void _DirWatcher_Created(object sender, FileSystemEventArgs e)
        {
            OnDirectoryChanged(sender, e);
        }

        private void _DirWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            OnDirectoryChanged(sender, e);
        }

        /// <summary>
        /// Calls the DirectoryChangedAction delegate
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDirectoryChanged(object sender, FileSystemEventArgs e)
        {
            bool isContinue = false;

            string watcherPath = _dirWatcher.Path;
            // For example, C:\Data\a.xml gives C:\Data, which must equal the watched path,
            // ignoring case.
            string fileDirectory = System.IO.Path.GetDirectoryName(e.FullPath);

            if (!_dirWatcher.IncludeSubdirectories)
            {
                //Watcher is not in recursive mode , so check paths
                if (string.Compare(watcherPath, fileDirectory, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    //The file event is not from the watcher path, discard.
                    return;
                }
            }

            // Folders pass whatever the extension; a deleted folder no longer exists, so the
            // Deleted check below lets it through.
            if (Directory.Exists(e.FullPath))
            {
                isContinue = true;
            }

            //If the thing its deleted, we dont really care about the filter, its deleted anyways right..
            if (e.ChangeType == WatcherChangeTypes.Deleted)
            {
                isContinue = true;
            }
            //Dont care about any other changes other then the filter type of files.
            else if (e.Name.EndsWith(Filter, StringComparison.CurrentCultureIgnoreCase))
            {
                isContinue = true;
            }

            if ((DirectoryChangedAction != null) & isContinue)
            {
                // Watcher events are raised off the UI thread, so the delegate is run through
                // App.UiInvoke.
                App.UiInvoke(DirectoryChangedAction, e);
            }
        }

        /// <summary>
        /// Disposes the Directory monitor
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool isDisposing)
        {
            if (_dirWatcher != null)
            {
                // Events are switched off first so that no handler runs while the delegates are
                // cleared and unhooked.
                _dirWatcher.EnableRaisingEvents = false;
                DirectoryChangedAction = null;
                RenamedAction = null;
                _dirWatcher.Changed -= _DirWatcher_Changed;
                _dirWatcher.Created -= _DirWatcher_Created;
                _dirWatcher.Deleted -= _DirWatcher_Deleted;
                _dirWatcher.Renamed -= _DirWatcher_Renamed;
            }

            // When called from the finalizer, cleanup stops after unhooking the events.
            if (!isDisposing)
                return;

            // Disposing the watcher is queued through App.UiInvoke, so it may happen after this
            // method returns.
            App.UiInvoke(new Action(() =>
                {
                    if (_dirWatcher != null)
                        _dirWatcher.Dispose();
                    _dirWatcher = null;
                }));
            Filter = null;
            Path = null;


        }

        ~DirectoryMonitor()
        {
            Dispose(false);
        }

        #endregion
    }
}
