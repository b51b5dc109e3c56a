/*
 * Loads the children of one explorer node on a thread-pool thread and reports them through events.
 * The constructor captures the node's type and path, LoadSubItemsAsync queues LoadSubItems, and
 * that method picks a source by type: network computers, ready drives plus network-shortcut
 * targets, WMI shares of a remote computer, or a folder's subdirectories and then its files.
 * Results go to AddItems when it has subscribers, otherwise one by one to AddItem. CancelLoading
 * is polled between steps, and once the try block is entered, Loaded fires even after an error or
 * cancellation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading;
using MiteNor.ZALDERENForms.CustomControls.Explorer.IO;
using MiteNor.ZALDERENForms.CustomControls.Explorer.Utils;
using ElneVo;
using Ookii.Dialogs.Wpf;

namespace MiteNor.ZALDERENForms.CustomControls.Explorer
{
    /// <summary>
    /// _type and _path are volatile because the constructor and the Type setter write them on the
    /// caller's thread, while LoadSubItems reads them on a pool thread.
    /// </summary>
    public sealed class FileSystemExplorerService
    {
        volatile DirObjectType _type;
        volatile string _path;

        public delegate void DirectoryLoadedHandler();

        public delegate void AddSubItemHandler( object child, DirObjectType childType );

        /// <summary>
        /// AddItems can receive lazy sequences, as the directory and file listings are, so the
        /// subscriber's enumeration does the actual file-system reads and attribute checks.
        /// </summary>
        public delegate void AddSubItemsHandler( IEnumerable<object> children, DirObjectType childType );

        /// <summary>
        /// Every raise in this class passes the service instance itself as userData.
        /// </summary>
        public delegate void ErrorHandler( Exception error, object userData );

        public event AddSubItemHandler AddItem;
        public event AddSubItemsHandler AddItems;
        public event DirectoryLoadedHandler Loaded;
        public event ErrorHandler OnError;

        /// <summary>
        /// Set from any thread to stop loading. It is checked only between steps, so a sequence
        /// already handed to AddItems is not interrupted.
        /// </summary>
        public volatile bool CancelLoading;

        public FileSystemExplorerService( IDirInfo directory )
        {
            if ( directory == null )
            {
                throw new ArgumentNullException( "directory" );
            }

            _type = directory.DirType;
            _path = directory.Path;

            // A blank path falls back to the node's name; for a RemotePC node, that value is
            // passed to GetServerShares as the server name.
            if ( string.IsNullOrWhiteSpace( _path ) )
                _path = directory.Name;
        }

        public DirObjectType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        /// Errors thrown while the query is built are logged and yield an empty list. Errors thrown
        /// later, during enumeration, reach whoever enumerates.
        /// </summary>
        public static IEnumerable<FileInfo> GetChildFiles( string directory )
        {
            try
            {
                return
                    Directory.EnumerateFiles( directory, "*", SearchOption.TopDirectoryOnly )
                .Where( x => File.Exists( x ) && ( File.GetAttributes( x ) & FileAttributes.Hidden ) != FileAttributes.Hidden && ( File.GetAttributes( x ) & FileAttributes.ReparsePoint ) != FileAttributes.ReparsePoint )
                        .Select( x => new FileInfo( x ) );
            }
            catch ( Exception ex )
            {
                Trace.WriteLine( ex.Message );
            }
            return new List<FileInfo>();
        }

        /// <summary>
        /// Applies the same filtering as GetChildFiles to directories; File.GetAttributes also
        /// accepts directory paths.
        /// </summary>
        public static IEnumerable<DirectoryInfo> GetChildDirectories( string directory )
        {
            try
            {
                return
                    Directory.EnumerateDirectories( directory, "*", SearchOption.TopDirectoryOnly )
                .Where( x => Directory.Exists( x ) && ( File.GetAttributes( x ) & FileAttributes.Hidden ) != FileAttributes.Hidden && ( File.GetAttributes( x ) & FileAttributes.ReparsePoint ) != FileAttributes.ReparsePoint )
                        .Select( x => new DirectoryInfo( x ) );
            }
            catch ( Exception ex )
            {
                Trace.WriteLine( ex.Message );
            }
            return new List<DirectoryInfo>();
        }

        /// <summary>
        /// Returns an eager list of drives that are ready, not optical and not named A:. Each drive
        /// is checked inside its own try, so a failing drive is logged and skipped without losing
        /// the rest.
        /// </summary>
        public static IEnumerable<DriveInfo> GetRootDirectories()
        {
            var drives = DriveInfo.GetDrives();

            var dis = new List<DriveInfo>();

            foreach ( var driveInfo in drives )
            {
                try
                {
                    if ( driveInfo.IsReady && driveInfo.DriveType != DriveType.CDRom &&
                        !driveInfo.Name.StartsWith( "A:", StringComparison.CurrentCultureIgnoreCase ) )
                        dis.Add( driveInfo );
                }
                catch ( Exception ex )
                {
                    DebugLogger.Logger.Append( ex );
                }
            }
            return dis;
        }

        public static IEnumerable<string> GetRemoteNetworkServers()
        {
            return new ShellNetworkComputers().Select( x => x );
        }

        /// <summary>
        /// Lists a server's shares over WMI with a two-second timeout for both the connection and
        /// the object retrieval.
        /// </summary>
        public static IEnumerable<NetworkShare> GetServerShares( string serverName )
        {
            // Normalises to a UNC prefix: for example, SRV and \\SRV both become \\SRV, and
            // scopePath becomes \\SRV\root\cimv2.
            serverName = string.Format( @"\\{0}", serverName.TrimStart( new char[] { '\\' } ) );
            var scopePath = string.Format( @"{0}\root\cimv2", serverName );
            var options = new ConnectionOptions
            {
                Timeout = new TimeSpan( 0, 0, 2 )
            };

            // Only remote servers get impersonation and stored credentials. The comparison is
            // ordinal, so a machine name that differs only in case counts as remote.
            if ( string.CompareOrdinal( serverName, @"\\" + Environment.MachineName ) != 0 )
            {
                //Use credentials supplied by used (Windows usesr)
                options.Impersonation = ImpersonationLevel.Impersonate;
                options.Authentication = AuthenticationLevel.Call; //Required. Ignored if Impersonation != Impersonate
                options.Locale = "MS_409";
                options.EnablePrivileges = true;
                // A credential stored for this server wins, then the one stored under
                // [AllServers]. With neither, no user name is set and the connection uses the
                // caller's identity.
                var allServerCredentials = CredentialDialog.RetrieveCredential( @"[AllServers]" );
                var currentServerCredential =
                    CredentialDialog.RetrieveCredential( serverName ) ?? allServerCredentials;
                if ( currentServerCredential != null )
                {
                    options.Username = currentServerCredential.UserName;
                    options.SecurePassword = currentServerCredential.SecurePassword;
                }
            }
            var scope = new ManagementScope( scopePath, options );
            try
            {
                // Keeps only instances whose Type property is 0 and wraps each one in a
                // NetworkShare.
                using (
                    var mc = new ManagementClass( scope, new ManagementPath( "Win32_Share" ),
                        new ObjectGetOptions { Timeout = new TimeSpan( 0, 0, 2 ) } ) )
                    return mc.GetInstances()
                    .Cast<ManagementObject>()
                    .Where( o => (uint)o.Properties["Type"].Value == 0 )
                    .Select( o => new NetworkShare( o ) );
            }
            catch ( ManagementException mEx )
            {
                // Access denied propagates, and in LoadSubItems it reaches OnError; other WMI
                // errors yield an empty list.
                if ( mEx.ErrorCode == ManagementStatus.AccessDenied )
                    throw;
                return new List<NetworkShare>();
            }
        }

        /// <summary>
        /// Returns at once. The work and every event then run on a thread-pool thread, so
        /// subscribers that touch the UI must marshal to its thread.
        /// </summary>
        public void LoadSubItemsAsync()
        {
            ThreadPool.QueueUserWorkItem( LoadSubItems );
        }

        void LoadSubItems( object state )
        {
            // This check comes before the try, so a blank path raises OnError but not Loaded.
            if ( string.IsNullOrWhiteSpace( _path ) )
            {
                if ( OnError != null )
                    OnError( new Exception( "directory path to load IsNullOrWhiteSpace" ), this );

                return;
            }

            try
            {
                switch ( _type )
                {
                    // Reports one AddItem per computer name; AddItems is not used for this type.
                    case DirObjectType.Network:
                        {
                            if ( CancelLoading ) return;

                            foreach ( var remoteServer in GetRemoteNetworkServers() )
                            {
                                if ( AddItem != null )
                                    AddItem( remoteServer, DirObjectType.RemotePC );
                            }
                            break;
                        }
                    case DirObjectType.MyComputer:
                        {
                            if ( CancelLoading ) return;

                            var dirs = GetRootDirectories();

                            if ( AddItems != null )
                                AddItems( dirs, DirObjectType.DiskDrive );
                            else
                            {
                                foreach ( var di in dirs )
                                {
                                    if ( AddItem != null ) AddItem( di, DirObjectType.DiskDrive );
                                }
                            }

                            if ( CancelLoading ) return;

                            // For each subfolder of the user's NetworkShortcuts folder, every .lnk
                            // file it contains is resolved to its target and wrapped in a DirInfo,
                            // giving one batch per subfolder.
                            foreach ( var netShortcuts in GetChildDirectories( Environment.GetFolderPath( Environment.SpecialFolder.NetworkShortcuts ) ).Select( dir => GetChildFiles( dir.FullName ).Where( x => x.Extension.Equals( ".lnk", StringComparison.CurrentCultureIgnoreCase ) ).Select( y => new DirInfo( ShortCutManager.GetShortcutTargetFile( y.FullName ) ) ) ) )
                            {
                                if ( CancelLoading ) return;
                                if ( AddItems != null )
                                    AddItems( netShortcuts, DirObjectType.Directory );
                                else
                                {
                                    foreach ( var ndflk in netShortcuts )
                                    {
                                        if ( CancelLoading ) return;
                                        if ( AddItem != null ) AddItem( ndflk, DirObjectType.Directory );
                                    }
                                }
                            }
                            break;
                        }
                    case DirObjectType.RemotePC:
                        {
                            if ( CancelLoading ) return;
                            // For this type, _path holds the server name.
                            foreach ( var networkShare in GetServerShares( _path ) )
                            {
                                if ( CancelLoading ) return;

                                if ( AddItem != null )
                                    AddItem( networkShare, DirObjectType.NetworkShare );
                            }
                            break;
                        }
                    // Any other type is treated as a folder path, and subdirectories are reported
                    // before files.
                    default:
                        {
                            if ( CancelLoading ) return;
                            var dirs = GetChildDirectories( _path );

                            if ( AddItems != null )
                                AddItems( dirs, DirObjectType.Directory );
                            else
                            {
                                foreach ( var dir in dirs )
                                {
                                    if ( CancelLoading ) return;

                                    if ( AddItem != null ) AddItem( dir, DirObjectType.Directory );
                                }
                            }

                            if ( CancelLoading ) return;
                            var files = GetChildFiles( _path );

                            if ( AddItems != null )
                                AddItems( files, DirObjectType.File );
                            else
                            {
                                foreach ( var f in files )
                                {
                                    if ( CancelLoading ) return;
                                    if ( AddItem != null ) AddItem( f, DirObjectType.File );
                                }
                            }
                            break;
                        }
                }
            }
            catch ( Exception ex )
            {
                // With an OnError subscriber the exception is reported. Without one it is rethrown
                // on the pool thread, where an unhandled exception ends the process.
                if ( OnError != null )
                    OnError( ex, this );
                else
                    throw;
            }
            finally
            {
                // Runs after success, cancellation returns and errors alike.
                if ( Loaded != null ) Loaded();
            }
        }

        public override string ToString()
        {
            // Returns the path, or the node's name when its path was blank.
            return _path;
        }
    }
}
