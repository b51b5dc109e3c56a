/*
 * Backs a settings screen covering user accounts edited through a PermissionsManager, the local
 * photos folder, the terminal-server flag, the device connection type, the TCP listening port and
 * the sync service status. The constructor reads the current user's saved values through the
 * property setters, which write back to the user or local settings only when a value differs.
 * Users load on a thread-pool thread, and each add is marshalled to the UI thread. SettingsLoaded
 * must then be called to attach the shared SyncManager; until it is, changing the port does not
 * start listening.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using ZenriTo;
using MiraTix.Common;
using MiraTix.Manager;
using ElbeNor.Model;
using ElbeNor.Utils;
using SolreRio;
using ElneVo;
using ViewModelSupport;
using System.Linq;
using Microsoft.Windows.Controls;
using MessageBox = Microsoft.Windows.Controls.MessageBox;
using MiraTix.DeviceCommunication;
using System.Windows;
using System.Threading;
using System.Net.Sockets;

namespace ElbeNor.ViewModel
{
	public class SettingsViewModel : ViewModelBase
	{
		/// <summary>
		/// Null when no user is signed in, in which case LoadSettings leaves every other field
		/// unset and the user commands do nothing.
		/// </summary>
		private UserProfile _User;
		private PermissionsManager _PermissionManager;
		private SyncManager _syncManager;

		public const string ServiceStatusPropertyName = "ServiceStatus";

		public bool IsTerminalServer
		{
			get { return this.Get(() => IsTerminalServer, @default: false); }
			set
			{
				// Unchanged values return early, and the local settings file is written only when
				// the stored flag differs, so loading the saved value writes nothing.
				if (this.IsTerminalServer == value) return;

				this.Set(() => this.IsTerminalServer, value);

				if (_User.LocalSettings.CurrentLocalSettings.TerminalServer == this.IsTerminalServer) return;

				_User.LocalSettings.CurrentLocalSettings.TerminalServer = this.IsTerminalServer;
				_User.LocalSettings.Save();
			}
		}

		public LiteUser SelectedUser
		{
			get { return Get(() => SelectedUser); }
			set 
			{
				// Leaving a row drops it from Edit to None, and entering a row in None puts it in
				// Edit, while a New row keeps its mode. Example: select A (None to Edit), then B;
				// A goes back to None and B becomes Edit.
				if (this.SelectedUser != null && this.SelectedUser.Mode != LiteUser.UserEditMode.New)
					this.SelectedUser.Mode = LiteUser.UserEditMode.None;
				
				Set(() => SelectedUser, value);

				if (this.SelectedUser != null && this.SelectedUser.Mode == LiteUser.UserEditMode.None)
					this.SelectedUser.Mode = LiteUser.UserEditMode.Edit;
			}
		}

		public ObservableCollection<LiteUser> Users
		{
			get { return Get(() => Users); }
			set { Set(() => Users, value); }
		}

		public bool IsSaveEnabled
		{
			get { return Get(() => IsSaveEnabled, @default: false); }
			set { Set(() => IsSaveEnabled, value); }
		}

		public bool IsNewEnabled
		{
			get { return Get(() => IsNewEnabled, @default: true); }
			set { Set(() => IsNewEnabled, value); }
		}

		public string ConfirmPassword
		{
			get { return Get(() => ConfirmPassword); }
			// Each change revalidates, so IsSaveEnabled follows the typed confirmation.
			set { Set(() => ConfirmPassword, value); ValidateUser(); }
		}

		public string PhotosFolder
		{
			get { return Get(() => PhotosFolder); }
			set
			{
				// A blank or non-existent folder is rejected and the old value kept. On first load
				// the old value is null, so nothing is moved, and a stored folder that no longer
				// exists leaves the property null.
				if (this.PhotosFolder == value) return;
				if (!CheckDestinationFolder(value)) return;

				CheckMovePhotosFromDefaultLocation(this.PhotosFolder, value);
				this.Set(() => this.PhotosFolder, value);

				// The setting is saved only when the stored folder differs, ignoring case.
				if (!string.IsNullOrWhiteSpace(this.PhotosFolder) && !_User.CurrentUserSettings.LocalPhotosFolder.Equals(this.PhotosFolder, StringComparison.CurrentCultureIgnoreCase))
				{
					_User.CurrentUserSettings.LocalPhotosFolder = this.PhotosFolder;
					_User.SaveUserSettingsFile();
				}

				this.CanViewPhotosFolder = Directory.Exists(this.PhotosFolder);
			}
		}

		public bool CanViewPhotosFolder
		{
			get { return Get(() => CanViewPhotosFolder, @default: false); }
			set { Set(() => CanViewPhotosFolder, value); }
		}

		public string ServiceStatus
		{
			// Shows 'Not Connected' until SettingsLoaded reads the manager's status; later updates
			// arrive through the status-changed event.
			get { return Get<string>(ServiceStatusPropertyName, @default: "Not Connected"); }
			set { Set(ServiceStatusPropertyName, value); }
		}

		public DeviceConnectionType DeviceConnectionType
		{
			get { return Get(() => DeviceConnectionType); }
			set 
			{
				if (this.DeviceConnectionType != value)
				{
					_User.LocalSettings.CurrentLocalSettings.DeviceConnectionType = value;
					_User.LocalSettings.Save();
				}

				Set(() => DeviceConnectionType, value);
			}
		}

		public string TCPPort
		{
			get { return Get(() => TCPPort, @default: string.Empty); }
			set 
			{ 
			    if (this.TCPPort == value) return;

				int port;
				int.TryParse(value, out port);

				// A value that does not parse, or that parses to 0, restores the current value.
				// Example: 'abc' keeps the old port, while '8080' is stored, listening starts on
				// it, and the result goes to TCPPortIsListening and App.IsListeningOnTCPPort.
				if (port == 0)
				{
					value = this.TCPPort;
					Set(() => TCPPort, value);
					return;			    
				}
				
			    Set(() => TCPPort, value);
				// Cleared first so the flag is false unless a new listen succeeds. When
				// _syncManager is null, as during construction, only the value is stored and the
				// saved setting is not rewritten.
				this.TCPPortIsListening = false;

				if (!string.IsNullOrWhiteSpace(this.TCPPort) && _syncManager != null)
				{
					this.TCPPortIsListening = _syncManager.BeginTcpListening(Convert.ToInt32(this.TCPPort));
					_User.CurrentUserSettings.TCPPortNum = this.TCPPort;
					_User.SaveUserSettingsFile();
					App.IsListeningOnTCPPort = TCPPortIsListening;
				}
			}
		}

		public bool TCPPortIsListening
		{
			get { return Get(() => TCPPortIsListening, @default: false); }
			set { Set(() => TCPPortIsListening, value); }
		}

	//##### COMMAND EVENT HANDLERS #####//

		public void Execute_SaveClick(object arg)
		{
			var user = arg as LiteUser;
			if (user == null || _PermissionManager == null)
				return;

			// Validation checks SelectedUser and ConfirmPassword, not the argument itself.
			if (!ValidateUser())
				return;

			if (user.Mode == LiteUser.UserEditMode.Edit)
				UpdateUser(user);
			else
				AddUser(user);

			// Clearing ConfirmPassword revalidates with no selection, which turns Save off again.
			user.Mode = LiteUser.UserEditMode.None;
			this.SelectedUser = null;
			this.ConfirmPassword = string.Empty;
		}

		public void Execute_RemoveClick(object arg)
		{
			var user = arg as LiteUser;
			if (user == null || _PermissionManager == null)
				return;

			// An unsaved new row exists only in Users, so it is simply dropped and New is offered
			// again.
			if (user.Mode == LiteUser.UserEditMode.New)
			{
				this.IsNewEnabled = true;
				this.Users.Remove(user);
				return;
			}
			
			MessageBoxResult result = MessageBox.Show(App.Current.MainWindow, "Confirm user removal of " + user.Username, "Remove "+user.Username, System.Windows.MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);

			// Only Cancel stops the removal. The deletion is saved at once and then mirrored in
			// Users.
			if (result == MessageBoxResult.Cancel)
				return;
				
			_PermissionManager.DeleteUser(user.UserID);
			_PermissionManager.SaveUsers();
			this.Users.Remove(user);
		}

		public void Execute_NewUserClick()
		{
			// Allows at most one unsaved new user at a time.
			if (Users.Any(u => u.Mode == LiteUser.UserEditMode.New))
				return;

			var user = new LiteUser {Mode=LiteUser.UserEditMode.New, Password=string.Empty};

			Users.Add(user);
			this.SelectedUser = user;
			this.IsNewEnabled = false;
		}

		public void Execute_ChangePhotosFolderClick()
		{
			var newDir = Tools.OpenFolder("Select The Folder for MiraTix to Upload Photos Into", this.PhotosFolder);

			// An empty result, or the same folder ignoring case, changes nothing; otherwise the
			// property setter validates, moves and saves.
			if (newDir == string.Empty || string.Equals(this.PhotosFolder, newDir, StringComparison.CurrentCultureIgnoreCase))
				return;

			this.PhotosFolder = newDir;
		}

		private static bool CheckDestinationFolder(string dest)
		{
			return !string.IsNullOrWhiteSpace(dest) && Directory.Exists(dest);
		}

		private void CheckMovePhotosFromDefaultLocation(string source, string dest)
		{
			if (!UserSettings.DefaultPhotosFolder.Equals(source, StringComparison.CurrentCultureIgnoreCase))
				return;

			// Runs before the new value is stored, so this.PhotosFolder is still the old default
			// folder. The move shows the standard dialogs, and a user cancel does nothing rather
			// than throwing.
			Microsoft.VisualBasic.FileIO.FileSystem.MoveDirectory(this.PhotosFolder, dest, showUI:Microsoft.VisualBasic.FileIO.UIOption.AllDialogs, onUserCancel:Microsoft.VisualBasic.FileIO.UICancelOption.DoNothing);
		}

		public void Execute_ViewPhotosFolderClick()
		{
			StartProcess(this.PhotosFolder);
		}

		public void Execute_ViewLogFolder()
		{
			StartProcess(DebugLogger.Logger.LogDirectory);	
		}

		public void Execute_ViewInspectionsFolder()
		{
			StartProcess(_User.CurrentUserSettings.MobileInspectionPath);
		}

		public void Execute_SwitchToManagerClick()
		{
			// The flag is saved before the manager executable is launched with the current user
			// passed after '/u'. This application then shuts down.
			_User.CurrentUserSettings.StartManagerOnLogIn = true;
			_User.SaveUserSettingsFile();
		
			StartProcess(Path.Combine(_User.AppStartupPath, "MiraTixion Manager.exe"), "/u " + Program.UserToLoad);
			MainViewModel.Shutdown(false);
		}

		public void Execute_ConnectToServiceClick()
		{
			_syncManager.ConnectToService();
		}

	//#################################//

		public SettingsViewModel()
		{
			LoadSettings();
		}

		public void SettingsLoaded()
		{
			// The null check means the status event is subscribed only once, however often this
			// runs.
			if (_syncManager == null)
			{
				_syncManager = SyncManager.Instance;
				_syncManager.SyncServiceConnectionStatusChanged += _syncManager_SyncServiceConnectionStatusChanged;
			}

			this.ServiceStatus = _syncManager.ZALDERENSyncConnectionStatus;
			this.TCPPortIsListening = App.IsListeningOnTCPPort;
		}

		public bool ValidateUser()
		{
			if (this.SelectedUser == null || string.IsNullOrWhiteSpace(this.SelectedUser.Username))
			{
				this.IsSaveEnabled = false;
				return false;
			}

			// A new user needs a password. The confirmation must match it for a new user, or
			// whenever one has been entered.
			bool isNew = this.SelectedUser.Mode == LiteUser.UserEditMode.New;
			if ((isNew && string.IsNullOrEmpty(this.SelectedUser.Password))
				|| ((isNew || !string.IsNullOrEmpty(this.ConfirmPassword)) && this.ConfirmPassword != this.SelectedUser.Password))
			{
				this.IsSaveEnabled = false;
				return false;
			}

			// Reached, for example, by an existing user whose confirmation is left empty, or by a
			// new user whose password 'x' is confirmed as 'x'.
			this.IsSaveEnabled = true;
			return true;
		}

	//##### PRIVATE MEMBERS ###########//

		private void _syncManager_SyncServiceConnectionStatusChanged(string ServerStatusInfo)
		{
			this.ServiceStatus = ServerStatusInfo;
		}

		private void LoadSettings()
		{
			_User = App.CurrentUser;

			if (_User == null)
				return;

			// The admin path is found from the working directory, falling back to a shared
			// AdminDictionaries folder.
			var path = PermissionUtils.GetAdminPath(Environment.CurrentDirectory);
			if (string.IsNullOrWhiteSpace(path))
				path = Path.Combine(Paths.SharedDirectory, "AdminDictionaries");

			_PermissionManager = new PermissionsManager(path, Environment.MachineName, Environment.UserName);

			// Assigned through the setters so the same validation runs. _syncManager is still null
			// here, so the port is stored but listening is not started.
			this.PhotosFolder = _User.CurrentUserSettings.LocalPhotosFolder;
			this.IsTerminalServer = _User.LocalSettings.CurrentLocalSettings.TerminalServer;
			this.DeviceConnectionType = _User.LocalSettings.CurrentLocalSettings.DeviceConnectionType;
			this.TCPPort = _User.CurrentUserSettings.TCPPortNum;

			// Users load off the UI thread, and LoadUsers adds each user to the collection on the
			// UI thread.
			ThreadPool.QueueUserWorkItem(o => LoadUsers());
		}

		private static void StartProcess(string path, string args = "")
		{
			var p = new Process {StartInfo = {FileName = path, Arguments = args}};

			// A failure to start is shown in a message box and logged, never rethrown.
			try
			{
				p.Start();	
			}
			catch (Exception e)
			{
				System.Windows.Forms.MessageBox.Show(e.Message);
				DebugLogger.Logger.Append(e);
			}
		}

		private void LoadUsers()
		{
			if (_PermissionManager == null)
				return;

			List<User> users = _PermissionManager.GetAllUsers();

			this.Users = new ObservableCollection<LiteUser>();
			foreach (var user in users)
			{
				var u = new LiteUser(user);

				// The signed-in user, matched by exact username, is marked as not deletable.
				if (u.Username == App.CurrentUser.Username)
					u.CanDelete = false;

				App.UiInvoke(() => this.Users.Add(u));
			}
		}

		private void UpdateUser(LiteUser user)
		{
			if (_PermissionManager == null)
				return;

			_PermissionManager.UpdateUser(user.UserID, user);
		}

		private void AddUser(LiteUser user)
		{
            this.IsNewEnabled = true;

			// Matches a saved user, not the draft, by username ignoring case. If one exists, the
			// draft is dropped and that user is selected instead.
			var entry = Users.Where(u => string.Compare(u.Username, user.Username, true) == 0 && u.Mode != LiteUser.UserEditMode.New).SingleOrDefault();

			//user already exists with that username, switch to update mode
			if (entry != null)
			{
				Users.Remove(user);
				this.SelectedUser = entry;
				return;
			}

			// A brand-new user joins the first available group, so at least one group must exist.
			// The ID returned by AddUser is stored back on the row.
			user.GroupAssociations.Add(_PermissionManager.AvailablePermissions.Groups[0].Name);
			user.UserID = _PermissionManager.AddUser(user);
		}

	//#################################//
	}
}
