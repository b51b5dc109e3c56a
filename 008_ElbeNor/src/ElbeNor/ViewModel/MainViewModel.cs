/*
 * Runs the main window. The Mode property moves the window between a transfer screen and the
 * screens for picking, creating and copying an inspection, and a back stack lets the user step
 * back through those screens. Inspection files chosen in the explorer, or passed in at startup,
 * become RemoteFile entries on worker threads. Those entries are added to RemoteProperties on the
 * UI thread and then queued as tasks on the shared SyncManager. Load must run after construction
 * to wire menus, sync events, TCP listening and saved pending downloads. Shutdown saves state, can
 * start the updater, and then ends the application.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using BrateNia;
using MiraTix.Common;
using MiraTix.DeviceCommunication;
using MiraTix.DeviceCommunication.ZALDERENSyncService;
using MiraTix.Manager;
using MiraTix.Manager.Updating;
using MiraTix.CALTETIA.Common;
using ElbeNor.Controls;
using ElbeNor.Model;
using ElbeNor.Properties;
using ElbeNor.Utils;
using ElbeNor.View;
using ElneVo;
using ZenriTo;
using MiteNor.ZALDERENForms.CustomControls.Explorer;
using MiteNor.ZALDERENForms.CustomControls.Explorer.DragDrop;
using MiteNor.ZALDERENForms.CustomControls.Explorer.ViewModel;
using SolreRio;
using InternalToolKit.Components.Collections;
using InternalToolKit.Components.Collections.ExtensionMethods;
using Microsoft.Windows.Controls;
using ViewModelSupport;
using Clipboard = System.Windows.Clipboard;
using MessageBox = Microsoft.Windows.Controls.MessageBox;
using Path = System.IO.Path;

namespace ElbeNor.ViewModel
{
	// ReSharper disable once InconsistentNaming
	public class MainViewModel : ViewModelBase
	{
		/// <summary>
		/// ResetEditMode sets ButtonText to BUTTON_TEXT_1 in Transfer mode and to BUTTON_TEXT_2 in
		/// every other mode.
		/// </summary>
		private const string BUTTON_TEXT_1 = "NEW INSPECTION";
		private const string BUTTON_TEXT_2 = "TRANSFER";

		/// <summary>
		/// These texts are shown while IsWarningVisible is true. When WARNING_FILEEXISTS is the
		/// message, the setter of IsWarningVisible also changes SaveText to OVERWRITE.
		/// </summary>
		public const string WARNING_FILEEXISTS = "File Already Exists";
		public const string WARNING_FILENAME_MISSING = "A File Name is Required to Save";

		public const string SAVE = "SAVE";
		public const string OVERWRITE = "OVERWRITE";

		/// <summary>
		/// WAITING is the default for SyncStatus and RemoteDeviceHeaderText. The SyncStatus setter
		/// also compares against it to choose the instruction text.
		/// </summary>
		public const string WAITING = "Waiting for Connection (Tap 'Sync or Connect' on remote device)";
		public const string CONNECTED = "Connected";

		/// <summary>
		/// These names are passed to the string-keyed Get and Set, so the change notifications use
		/// exactly these strings.
		/// </summary>
		public const string CurrentUserPropertyName = "CurrentUser";
		public const string SyncStatusPropertyName = "SyncStatus";

		/// <summary>
		/// The image is built once per process and used as the icon of the download menu item that
		/// InitExplorer creates.
		/// </summary>
		private static readonly Image downloadIcon = new Image
		{
			Width = 24,
			Height = 24,
			Stretch = System.Windows.Media.Stretch.Fill,
			Source = (System.Windows.Media.ImageSource)Tools.GetImage("/Images/BlueRightArrow.png")
		};

		/// <summary>
		/// Taken from App.CurrentUser in the constructor. Licences, settings, paths and templates
		/// are all read through it.
		/// </summary>
		private readonly UserProfile _userProfile;
		private readonly SyncManager _syncManager = SyncManager.Instance;
		/// <summary>
		/// Execute_GoPreviousState sets this flag before changing Mode, so AddStateToBackStack does
		/// not push the mode being left. AddStateToBackStack clears the flag again.
		/// </summary>
		private bool _isStatePrevious;
		/// <summary>
		/// None means ApplyUpdate does nothing on close. Continue and Run both start the updater,
		/// and Continue also adds the "/c " argument.
		/// </summary>
		private UpdateOnCloseMode _applyUpdateOnClose;
		/// <summary>
		/// Holds earlier Mode values for the Back command. The stack is emptied whenever the user
		/// leaves or enters Transfer mode.
		/// </summary>
		private Stack<int> _backStateStack = new Stack<int>();
		/// <summary>
		/// Set to true when the user agrees to close for an update. ApplyUpdate then appends " /r"
		/// to the updater arguments.
		/// </summary>
		private bool _restartAfterupdate;
		private AutoUpdateWrapper _autoUpdate;
		/// <summary>
		/// Passed to the static Shutdown(bool). Only Execute_CloseClick sets it, so a shutdown
		/// started from the update prompt does not log the user off unless Close was clicked
		/// earlier.
		/// </summary>
		private bool _logUserOffOnClose;

		/// <summary>
		/// Sync status events copy SyncStatus into this header text, or set it to
		/// "Communicating..." for statuses not in the listed group.
		/// </summary>
		public string RemoteDeviceHeaderText { get => Get(() => RemoteDeviceHeaderText, WAITING); set => Set(() => RemoteDeviceHeaderText, value); }

		/// <summary>
		/// Made Visible while a modal dialog is open and set back to Collapsed or Hidden when the
		/// dialog closes.
		/// </summary>
		public System.Windows.Visibility DisableBackgroundVisibility
		{
			get => Get(() => DisableBackgroundVisibility, System.Windows.Visibility.Hidden);
			set => Set(() => DisableBackgroundVisibility, value);
		}

		/// <summary>
		/// ResetEditMode makes this false only in Transfer mode, so Back is available on every
		/// other screen.
		/// </summary>
		public bool IsBackEnabled { get => Get(() => IsBackEnabled); set => Set(() => IsBackEnabled, value); }

		/// <summary>
		/// Mode stores these values as plain ints. The casts in ResetEditMode and in the switch
		/// statements depend on these numbers.
		/// </summary>
		public enum EditMode
		{
			Transfer = 0,
			SelectForm = 1,
			Create = 2,
			Copy = 3,
		}

		/// <summary>
		/// NewInspectionType stores these values as ints. Execute_SaveNewInspection casts Default,
		/// Start and End straight to MobilePropertyType. Any value above End is sent as Default.
		/// </summary>
		public enum InspectionType
		{
			Default = 0,
			Start = 1,
			End = 2,
			Entry = 3,
			Exit = 4,
			Invalid = 5,
		}

		/// <summary>
		/// Stays true until a rego is selected. After that the SelectedRegoIndex setter derives it
		/// from whether the current rego has a valid licence.
		/// </summary>
		public bool IsDemo
		{
			get => Get(() => IsDemo, true);
			set
			{
				Set(() => IsDemo, value);
			}
		}

		/// <summary>
		/// Returns null while no user profile is present.
		/// </summary>
		public IList<LicenseDetails> ZALDERENRegos => _userProfile?.MiraTixRegos;

		/// <summary>
		/// Setting the index starts a chain: the profile switches rego, IsDemo is recomputed,
		/// packages are rebuilt, remote entries are re-licensed and templates are refreshed. The
		/// default of -1 means nothing is selected until SetLastRego runs.
		/// </summary>
		public int SelectedRegoIndex
		{
			get => Get(() => SelectedRegoIndex, -1);
			set
			{
				Set(() => SelectedRegoIndex, value);
				_userProfile.ChangeCurrentRego(SelectedRegoIndex);
				IsDemo = !_userProfile.CurrentRego.IsValidLicense;
				SetAvailablePackages();
				UpdateIsValidLicenceRemoteProperties();
				UpdateTemplates();
			}
		}

		/// <summary>
		/// The old mode is pushed only when the value actually changes. ResetEditMode runs on every
		/// assignment, even when the value is the same, so it resets the screen's fields each time.
		/// </summary>
		public int Mode
		{
			get => Get(() => Mode);
			set
			{
				if (Mode != value)
				{
					AddStateToBackStack(Mode);
				}
				Set(() => Mode, value);
				ResetEditMode();
			}
		}

		public string ButtonText { get => Get(() => ButtonText, BUTTON_TEXT_1); set => Set(() => ButtonText, value); }

		public string SaveText { get => Get(() => SaveText, SAVE); set => Set(() => SaveText, value); }

		/// <summary>
		/// The caption reads OVERWRITE only when the warning is shown and WarningMsg already holds
		/// the file-exists text. For that reason CheckNewFilePath sets WarningMsg before it sets
		/// this property.
		/// </summary>
		public bool IsWarningVisible
		{
			get => Get(() => IsWarningVisible);
			set
			{
				Set(() => IsWarningVisible, value);
				if (value && WarningMsg == WARNING_FILEEXISTS)
				{
					SaveText = OVERWRITE;
					return;
				}
				SaveText = SAVE;
			}
		}

		public string WarningMsg { get => Get(() => WarningMsg); set => Set(() => WarningMsg, value); }

		public ObservableCollection<string> AvailableForms { get => Get(() => AvailableForms); set => Set(() => AvailableForms, value); }

		/// <summary>
		/// Mode is set to Create before the preview is built. Setting Mode runs ResetEditMode,
		/// which clears PreviewForm, so a preview built first would be lost. A blank value only
		/// stores the selection.
		/// </summary>
		public string SelectedForm
		{
			get => Get(() => SelectedForm);
			set
			{
				Set(() => SelectedForm, value);
				if (string.IsNullOrWhiteSpace(value))
				{
					return;
				}
				Mode = (int)EditMode.Create;
				SetPreviewFormFromTemplate(value);
			}
		}

		public ObservableCollection<LicenseDefinition> AvailablePackages { get => Get(() => AvailablePackages); set => Set(() => AvailablePackages, value); }

		/// <summary>
		/// Forms for the package are loaded in the background only outside Transfer mode. In
		/// Transfer mode the selection is stored without loading anything.
		/// </summary>
		public LicenseDefinition SelectedPackage
		{
			get => Get(() => SelectedPackage);
			set
			{
				Set(() => SelectedPackage, value);
				if (Mode != (int)EditMode.Transfer)
				{
					LoadForms(value);
				}
			}
		}

		public LibraryItem PreviewForm { get => Get(() => PreviewForm); set => Set(() => PreviewForm, value); }

		public string NewSaveDirectory { get => Get(() => NewSaveDirectory); set => Set(() => NewSaveDirectory, value); }

		/// <summary>
		/// Each new name re-runs CheckNewFilePath, so the overwrite warning follows what the user
		/// types.
		/// </summary>
		public string NewFileName
		{
			get => Get(() => NewFileName);
			set
			{
				Set(() => NewFileName, value);
				CheckNewFilePath();
			}
		}

		/// <summary>
		/// Holds an InspectionType value as an int. SetNewInspectionType and SetPreviewForm set it
		/// from the file being previewed.
		/// </summary>
		public int NewInspectionType { get => Get(() => NewInspectionType); set => Set(() => NewInspectionType, value); }

		public ExplorerWindowViewModel Explorer2 { get => Get(() => Explorer2); set => Set(() => Explorer2, value); }

		/// <summary>
		/// Reads the explorer's selection live each time, so callers always see the current
		/// selection.
		/// </summary>
		public IList<DirInfo> SelectedFiles => Explorer2.SelectedItems;

		public string IPAddress { get => Get(() => IPAddress, string.Empty); set => Set(() => IPAddress, value); }

		public string MachineName => Environment.MachineName;

		public string CurrentUser { get => Get(CurrentUserPropertyName, string.Empty); set => Set(CurrentUserPropertyName, value); }

		/// <summary>
		/// The port is stored as a string in user settings. Load converts it with Convert.ToInt32
		/// before listening.
		/// </summary>
		public string TCPPort => _userProfile.CurrentUserSettings.TCPPortNum;

		public bool TCPPortIsListening => App.IsListeningOnTCPPort;

		/// <summary>
		/// Instruct1Text is rewritten only when the status really changes. WAITING gives the
		/// connect prompt, and any other status gives the drag prompt.
		/// </summary>
		public string SyncStatus
		{
			get => Get(SyncStatusPropertyName, WAITING);
			set
			{
				if (SyncStatus != value)
				{
					Instruct1Text = value == WAITING ? "Connect device to begin" : "Drag inspections here to download to device";
				}
				Set(SyncStatusPropertyName, value);
			}
		}

		/// <summary>
		/// This same collection is handed to the sync manager as its InstructionSet in Load, so
		/// both sides work on one list of entries.
		/// </summary>
		public ThreadSafeObservableCollection<RemoteFile> RemoteProperties { get => Get(() => RemoteProperties); set => Set(() => RemoteProperties, value); }

		public string Instruct1Text { get => Get(() => Instruct1Text, "Connect device to begin"); set => Set(() => Instruct1Text, value); }

		public string RemoteFileFilter { get => Get(() => RemoteFileFilter, string.Empty); set => Set(() => RemoteFileFilter, value); }

		public ObservableCollection<NotifySyncClient> ConnectedDevices => _syncManager.ConnectedDevices;

		/// <summary>
		/// Changing this property also runs CurrentDeviceChanged through the DependsUpon attribute.
		/// </summary>
		public NotifySyncClient CurrentDevice { get => Get(() => CurrentDevice); set => Set(() => CurrentDevice, value); }

		public void Execute_ConnectToDevice(object arg)
		{
		}

		/// <summary>
		/// Tells the sync manager which client is now active and clears the remote file filter,
		/// because the old filter applied to the previous device.
		/// </summary>
		[DependsUpon("CurrentDevice")]
		private void CurrentDeviceChanged()
		{
			_syncManager.SetConnectedClient(CurrentDevice);
			RemoteFileFilter = string.Empty;
		}

		#region Initializing Stuff

		/// <summary>
		/// Only the explorer, the profile and the entry list are set up here. The sync service,
		/// explorer menus and saved downloads wait until Load.
		/// </summary>
		public MainViewModel()
		{
			Explorer2 = new ExplorerWindowViewModel();
			_userProfile = App.CurrentUser;
			RemoteProperties = new ThreadSafeObservableCollection<RemoteFile>();

			// A folder change updates the save location in Create and Copy modes. An item
			// selection updates the preview in Copy mode.
			Explorer2.SelectedFolderChangedAction = UpdateSaveLocation;
			Explorer2.SelectedItemChangedAction = SetPreviewFormFromSelected;
		}
		#endregion

		#region Event Callback
		/// <summary>
		/// The main window is dimmed while the history dialog is open and undimmed when it closes.
		/// </summary>
		public void Execute_HistoryCommand()
		{
			View.History history = new View.History();
			DisableBackgroundVisibility = System.Windows.Visibility.Visible;
			history.ShowDialog();
			DisableBackgroundVisibility = System.Windows.Visibility.Collapsed;
		}

		public void Execute_RegisterCommand()
		{
			RegisterMiraTix();
		}

		/// <summary>
		/// The About window returning true is taken as a request to check for updates.
		/// </summary>
		public void Execute_AboutClick()
		{
			About aboutWindow = new About { Owner = System.Windows.Application.Current.MainWindow };

			DisableBackgroundVisibility = System.Windows.Visibility.Visible;
			bool? ret = aboutWindow.ShowDialog();
			DisableBackgroundVisibility = System.Windows.Visibility.Collapsed;
			bool bRetV = ret != null && ret.Value;

			if (bRetV)
			{
				Execute_UpdateClick();
			}
		}

		/// <summary>
		/// RefreshBindings runs after the dialog closes so every binding rereads settings that may
		/// have changed.
		/// </summary>
		public void Execute_SettingsClick()
		{
			Settings2 settings = new View.Settings2 { Owner = System.Windows.Application.Current.MainWindow };

			DisableBackgroundVisibility = System.Windows.Visibility.Visible;
			settings.ShowDialog();
			RefreshBindings();
			DisableBackgroundVisibility = System.Windows.Visibility.Collapsed;
		}

		public void Execute_DictionaryClick()
		{
			View.EditDictionary frm = new View.EditDictionary { Owner = System.Windows.Application.Current.MainWindow };

			DisableBackgroundVisibility = System.Windows.Visibility.Visible;
			frm.ShowDialog();
			RefreshBindings();
			DisableBackgroundVisibility = System.Windows.Visibility.Collapsed;
		}

		/// <summary>
		/// _autoUpdate is assigned on a pool thread that Load starts. When no update is needed, the
		/// user is told and the running flag is removed. Otherwise the pending-update prompt is
		/// shown in Run mode.
		/// </summary>
		public void Execute_UpdateClick()
		{
			if (!_autoUpdate.isUpdateRequired())
			{
				MessageBox.Show(System.Windows.Application.Current.MainWindow, "There are no updates available for ZALDERENInpsect.",
					"MiraTix Is Up To Date", MessageBoxButton.OK, MessageBoxImage.Information);

				_autoUpdate.RemoveUpdateRunningFlag();

				return;
			}

			PromptForPendingUpdate(false);
		}

		/// <summary>
		/// With no argument the command is always enabled. With an argument it is enabled only when
		/// the machine reports more than one IP address.
		/// </summary>
		public bool CanExecute_ShowAllIpsClick(object arg)
		{
			if (arg == null)
			{
				return true;
			}

			return Tools.GetIPs().Count() > 1;
		}

		/// <summary>
		/// The enumeration is turned into an array once, so the count and the listed addresses come
		/// from the same snapshot. With two addresses, for example, the plural wording is used and
		/// each address appears on its own line.
		/// </summary>
		public void Execute_ShowAllIpsClick()
		{
			IEnumerable<IPAddress> ips = Tools.GetIPs();
			IPAddress[] iPAddresses = ips as IPAddress[] ?? ips.ToArray();
			int ipCount = iPAddresses.Count();

			if (ipCount == 0)
			{
				MessageBox.Show(System.Windows.Application.Current.MainWindow, "Could not find an IP Address", "No IP Address Found",
					MessageBoxButton.OK, MessageBoxImage.Information);
				return;
			}

			string ipAddresses = iPAddresses.Aggregate(string.Empty, (current, ip) => string.Concat(current, ip, "\n"));

			string pluralMsg = "You may wish to try the following IP address";

			if (ipCount > 1)
			{
				pluralMsg = "You may wish to try one of the following IP addresses";
			}

			MessageBox.Show(System.Windows.Application.Current.MainWindow,
				string.Format("{0} if you are having troubles syncing/connecting.\n\n{1}", pluralMsg, ipAddresses),
				"Computer IP Addresses ",
				MessageBoxButton.OK, MessageBoxImage.Information);
		}

		/// <summary>
		/// Used both as a button handler and as the drop handler registered in InitExplorer. The
		/// destination is the current explorer folder by default. Dropping onto a folder uses that
		/// folder, and dropping onto a file uses the file's parent folder.
		/// </summary>
		public void Execute_SaveAsClick(object param)
		{
			IList<RemoteFile> selectedFiles = GetSelectedRemoteFiles();
			if (selectedFiles.Count == 0)
			{
				return;
			}

			selectedFiles.Each(i => i.SaveType = RemoteFile.SaveState.SaveAs);

			string destFolder = Explorer2.CurrentDirectory == null ? string.Empty : Explorer2.CurrentDirectory.Path;

			if (param is IDropInfo dropInfo && dropInfo.TargetItem is DirInfo dirInfo)
			{
				destFolder = dirInfo.DirType == DirObjectType.File ? dirInfo.Parent : dirInfo.Path;
			}

			PrepPareFilesForUpload(selectedFiles, destFolder);
		}

		/// <summary>
		/// No destination folder is passed, so PrepPareFilesForUpload keeps each file's own local
		/// path and the original files are updated.
		/// </summary>
		public void Execute_OverwriteClick()
		{
			IList<RemoteFile> selectedFiles = GetSelectedRemoteFiles();
			if (selectedFiles.Count == 0)
			{
				return;
			}

			selectedFiles.Each(i => i.SaveType = RemoteFile.SaveState.UpdateOriginal);

			PrepPareFilesForUpload(selectedFiles);
		}

		/// <summary>
		/// Every selected entry is marked for deletion, and one delete task covers the whole batch.
		/// No task is queued when nothing is selected.
		/// </summary>
		public void Execute_RemoveClick()
		{
			IList<RemoteFile> selectedFiles = GetSelectedRemoteFiles();

			foreach (RemoteFile t in selectedFiles)
			{
				t.Task = RemoteFile.Tasks.DeleteRemoteFile;
			}

			if (selectedFiles.Count > 0)
			{
				_syncManager.AddTask(new Task(RemoteFile.Tasks.DeleteRemoteFile, selectedFiles));
			}
		}

		/// <summary>
		/// The local path and property type are read before the entry is removed. The same file is
		/// then queued again, so PrepareInspectionsForDownload rebuilds the entry from scratch.
		/// </summary>
		public void Execute_RedownloadClick(object param)
		{
			if (!(param is RemoteFile remoteFile))
			{
				return;
			}
			string localFilePath = remoteFile.LocalPCFilePath;
			MobilePropertyType propertyType = remoteFile.PropertyType;

			RemoteProperties.Remove(remoteFile);

			DownloadFiles(new[] { localFilePath }, propertyType);
		}

		/// <summary>
		/// Entries with no real local path are skipped, including those made on the device. A
		/// folder that no longer exists is also skipped.
		/// </summary>
		public void Execute_NavigateToFolderClick(object param)
		{
			if (!(param is RemoteFile remoteFile) || string.IsNullOrWhiteSpace(remoteFile.LocalPCFilePath) || "[Created on Device]".Equals(remoteFile.LocalPCFilePath))
			{
				return;
			}

			DirectoryInfo folderInfo = new DirectoryInfo(Path.GetDirectoryName(remoteFile.LocalPCFilePath));

			if (folderInfo.Exists == false)
			{
				return;
			}

			Explorer2.SetCurrentDirectoryFromPath(folderInfo.FullName);
		}

		/// <summary>
		/// The window is dimmed and the log-off flag is set before Shutdown, so the static Shutdown
		/// logs the user off.
		/// </summary>
		public void Execute_CloseClick()
		{
			DisableBackgroundVisibility = System.Windows.Visibility.Visible;
			_logUserOffOnClose = true;
			Shutdown();
		}

		/// <summary>
		/// The RemoteFile comes from the DataContext of the template's ContentPresenter. A missing
		/// local file drops the entry. Otherwise the task becomes SendToDevice and a new template
		/// selector is assigned, so the presenter chooses its template again. The address is then
		/// written into the file and the file is queued again.
		/// </summary>
		public void Execute_InsertAddressClick(object param)
		{
			ContentPresenter cp = param as ContentPresenter;

			RemoteFile remoteFile = cp?.DataContext as RemoteFile;

			if (string.IsNullOrWhiteSpace(remoteFile?.Address))
			{
				return;
			}

			if (File.Exists(remoteFile.LocalPCFilePath) == false)
			{
				MessageBox.Show(System.Windows.Application.Current.MainWindow,
					$"Could not save Address.\nThe file: {remoteFile.LocalPCFilePath}, has been moved,renamed or delete.\n\nPlease try downloading the file again.", "File Missing", MessageBoxButton.OK, MessageBoxImage.Warning);

				RemoteProperties.Remove(remoteFile);
				return;
			}

			remoteFile.Task = RemoteFile.Tasks.SendToDevice;
			if (cp != null)
			{
				cp.ContentTemplateSelector = new ElbeNor.Utils.TemplateSelectors.RemoteFileTemplateSelector();
			}

			UpdateForm(remoteFile);

			Execute_RedownloadClick(remoteFile);
		}

		/// <summary>
		/// Same as Execute_RemoveClick, but for the one entry passed as the command parameter.
		/// </summary>
		public void Execute_RemoveRemoteFile(object param)
		{
			if (!(param is RemoteFile remoteFile))
			{
				return;
			}

			remoteFile.Task = RemoteFile.Tasks.DeleteRemoteFile;

			_syncManager.AddTask(new Task(RemoteFile.Tasks.DeleteRemoteFile, new List<RemoteFile> { remoteFile }));
		}

		/// <summary>
		/// SelectForm mode is entered first, so when the first package is picked below, the
		/// SelectedPackage setter loads its forms. An existing package selection is left as it is.
		/// </summary>
		public void Execute_CreateNew()
		{
			Mode = (int)EditMode.SelectForm;

			if (AvailablePackages == null || AvailablePackages.Any() == false)
			{
				return;
			}

			if (SelectedPackage == null)
			{
				SelectedPackage = AvailablePackages[0];
			}
		}

		/// <summary>
		/// An empty path means the dialog was cancelled. The folder is set before the file name, so
		/// the CheckNewFilePath call in the NewFileName setter sees the new folder.
		/// </summary>
		public void Execute_ChangeFolderClick()
		{
			string saveFilePath = Tools.SaveFileDialog("Save New Inpection As", NewSaveDirectory, NewFileName, ".frm");

			if (saveFilePath == string.Empty)
			{
				return;
			}

			NewSaveDirectory = Path.GetDirectoryName(saveFilePath);
			NewFileName = Path.GetFileName(saveFilePath);
		}

		/// <summary>
		/// Setting Mode pushes the mode being left. Clearing afterwards drops that push, so Back
		/// has nothing to return to from Transfer.
		/// </summary>
		public void Execute_TransferMode()
		{
			Mode = (int)EditMode.Transfer;
			_backStateStack?.Clear();
		}

		/// <summary>
		/// Example: Transfer to SelectForm leaves the stack as [0]. Choosing a form moves to Create
		/// and leaves [0,1]. Back pops 1, and the flag stops Create from being pushed. A second
		/// Back pops 0 and returns to Transfer.
		/// </summary>
		public void Execute_GoPreviousState()
		{
			if (_backStateStack == null || _backStateStack.Count <= 0)
			{
				return;
			}
			_isStatePrevious = true;
			Mode = _backStateStack.Pop();
		}

		/// <summary>
		/// Checks run in this order: a preview must exist, a file name must be given, and the
		/// target must be a real folder. The .frm extension is added if missing. Create and Copy
		/// then save the file, queue it for download and return to Transfer mode. Any other mode
		/// returns without saving.
		/// </summary>
		public void Execute_SaveNewInspection()
		{
			if (PreviewForm == null)
			{
				return;
			}

			if (string.IsNullOrWhiteSpace(NewFileName))
			{
				WarningMsg = WARNING_FILENAME_MISSING;
				IsWarningVisible = true;
				return;
			}

			// The explorer's root pseudo-folder has no real path, so a file cannot be saved there.
			if (string.Compare(Explorer2.CurrentDirectory.Path, Resources.My_Computer_String, StringComparison.OrdinalIgnoreCase) == 0)
			{
				MessageBox.Show(System.Windows.Application.Current.MainWindow, "Please select a folder to save the file to.", "Can't Save File",
					MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}

			if (string.Compare(Path.GetExtension(NewFileName), ".frm", StringComparison.OrdinalIgnoreCase) != 0)
			{
				NewFileName = NewFileName + ".frm";
			}

			string newFilePath = Path.Combine(NewSaveDirectory, NewFileName);

			switch (Mode)
			{
				case (int)EditMode.Create:
					try
					{
						// Any existing target is deleted first because the two-argument File.Move
						// throws when the destination already exists. This is how a confirmed
						// overwrite takes effect.
						ZALDERENFileManager.DeleteFile(newFilePath);
						File.Move(PreviewForm.FileFullName, newFilePath);
						PreviewForm.IsInPreviewMode = false;
					}
					catch (Exception excep)
					{
						DebugLogger.Logger.Append(excep);
						MessageBox.Show(System.Windows.Application.Current.MainWindow, $"The file ({newFilePath}) could not be saved.\nThe error was:\n{excep.Message}", "Can't Save File",
						   MessageBoxButton.OK, MessageBoxImage.Warning);
						return;
					}
					break;
				case (int)EditMode.Copy:
					// Address, tenant and owner are read before DoCopyComments and written back
					// afterwards, so the saved copy keeps the values of the source form.
					string[] previusProperties = { PreviewForm.Address, PreviewForm.TenantName, PreviewForm.OwnerName };
					DoCopyComments(newFilePath);
					PreviewForm.FileFullName = newFilePath;
					PreviewForm.IsInPreviewMode = false;
					PreviewForm.Address = previusProperties[0];
					PreviewForm.TenantName = previusProperties[1];
					PreviewForm.OwnerName = previusProperties[2];
					break;
				default:
					return;
			}

			// After either branch the item points at the new path and is saved there. The preview
			// is then dropped so the next screen starts empty.
			PreviewForm.FileFullName = newFilePath;
			PreviewForm.Save();
			PreviewForm = null;

			// Default (0), Start (1) and End (2) are cast straight to MobilePropertyType. Entry
			// (3), Exit (4) and Invalid (5) are sent as Default.
			MobilePropertyType propType = NewInspectionType > (int)InspectionType.End ? MobilePropertyType.Default : (MobilePropertyType)NewInspectionType;

			DownloadFiles(new[] { newFilePath }, propType);

			Mode = (int)EditMode.Transfer;
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// The forms executable is started without waiting for it. EnableRaisingEvents lets the
		/// Exited handler reload the regos once registration closes. Launch errors are only logged.
		/// </summary>
		private void RegisterMiraTix()
		{
			try
			{
				Process inspProc = new Process();
				inspProc.StartInfo.FileName = Path.Combine(RegistrySettings.ZALDERENFormsFolder, "ZALDERENForms.exe");
				// "/a" adds a registration, as the launcher asks it.
				inspProc.StartInfo.Arguments = "/a";
				inspProc.EnableRaisingEvents = true;
				inspProc.Exited += (o, e) => ReloadRegos();
				inspProc.Start();
			}
			catch (Exception excep)
			{
				DebugLogger.Logger.Append(excep);
			}
		}

		/// <summary>
		/// Packages are reloaded, and the regos list is announced as changed before the last-used
		/// rego is selected again.
		/// </summary>
		private void ReloadRegos()
		{
			App app = System.Windows.Application.Current as App;
			if (app == null)
			{
				return;
			}

			app.LoadPackages();
			RaisePropertyChanged("ZALDERENRegos");
			// The rego selection is deferred by 50 ms rather than applied straight after the
			// ZALDERENRegos change notification.
			DeferredAction.Create(SetLastRego).Defer(new TimeSpan(0, 0, 0, 0, 50));
		}

		/// <summary>
		/// Copying a form onto its own path does nothing. Copy errors are logged, and the report
		/// type conversion below still runs.
		/// </summary>
		private void DoCopyComments(string sNewFilePath)
		{
			if (PreviewForm.FileFullName.Equals(sNewFilePath))
			{
				return;
			}

			FormDefinition.ReportType reportType = _userProfile.LocalSettings.GetReportType(PreviewForm.FormType, true);

			try
			{
				File.Copy(PreviewForm.FileFullName, sNewFilePath, true);
			}
			catch (Exception excep)
			{
				DebugLogger.Logger.Append(excep);
			}

			// Routine reports are copied unchanged.
			if (reportType == FormDefinition.ReportType.Routine)
			{
				return;
			}

			string sPropertyTemplate = string.Empty;

			// The template is chosen from the chosen inspection type. For Entry and Exit, a source
			// of the other kind has its form type rewritten by swapping the EXIT and ENTRY
			// markers. Default and Invalid leave the template empty.
			switch (NewInspectionType)
			{
				case (int)InspectionType.Start:
					sPropertyTemplate = _userProfile.LocalSettings.GetStartPropertyTemplate(PreviewForm.FormType);
					break;
				case (int)InspectionType.End:
					sPropertyTemplate = _userProfile.LocalSettings.GetEndPropertyTemplate(PreviewForm.FormType);
					break;
				case (int)InspectionType.Entry:
					sPropertyTemplate = _userProfile.LocalSettings.GetDefaultPropertyTemplate(
						reportType == FormDefinition.ReportType.Entry ? PreviewForm.FormType : PreviewForm.FormType.Replace(ZALDERENFileManager.EXIT, ZALDERENFileManager.ENTRY));
					break;
				case (int)InspectionType.Exit:
					sPropertyTemplate = _userProfile.LocalSettings.GetDefaultPropertyTemplate(
						reportType == FormDefinition.ReportType.Exit ? PreviewForm.FormType : PreviewForm.FormType.Replace(ZALDERENFileManager.ENTRY, ZALDERENFileManager.EXIT));
					break;

			}

			PreviewForm.ConvertReportType(sPropertyTemplate, _userProfile.LocalSettings.CurrentLocalSettings.LocalTemplatesFolder, _userProfile.LocalSettings);
		}

		/// <summary>
		/// The address is written into the local file by loading it as a LibraryItem and saving it.
		/// The entry's path is then switched to the .frm extension. Nothing happens when the file
		/// is missing.
		/// </summary>
		private void UpdateForm(IProperty remoteFile)
		{
			if (remoteFile == null)
			{
				return;
			}

			if (File.Exists(remoteFile.LocalPCFilePath) == false)
			{
				return;
			}

			LibraryItem li = new LibraryItem(new FileInfo(remoteFile.LocalPCFilePath), _userProfile)
			{
				Address = remoteFile.Address
			};
			li.Save();

			remoteFile.LocalPCFilePath = Path.ChangeExtension(remoteFile.LocalPCFilePath, ".frm");
		}

		/// <summary>
		/// The order is: pending downloads and pinned folders are saved, the current folder becomes
		/// the default, and history is saved. The updater is then stopped and unhooked, a pending
		/// update is launched, and finally the application ends.
		/// </summary>
		private void Shutdown()
		{
			SavePendingDownloads();
			PinnedItem.SaveFavouriteItems(Explorer2.PinnedItems, ((User)_userProfile).UserSettingsPath);

			if (Explorer2.CurrentDirectory != null)
			{
				_userProfile.CurrentUserSettings.DefaultZALDERENFormsFolder = Explorer2.CurrentDirectory.Path;
				_userProfile.SaveUserSettingsFile();
			}
			HistoryManager.Instance.SaveHistory();

			if (_autoUpdate != null)
			{
				_autoUpdate.StopProcess();
				_autoUpdate.UpdatePending -= _autoUpdate_UpdatePending;
			}
			
			ApplyUpdate();
			Shutdown(_logUserOffOnClose);
		}

		/// <summary>
		/// Returns a list copy, so callers can change entries without enumerating the live
		/// collection.
		/// </summary>
		private IList<RemoteFile> GetSelectedRemoteFiles()
		{
			return RemoteProperties.Where(f => f.IsSelected).ToList();
		}

		/// <summary>
		/// The licence code is taken from the report type with "Start" and "End" removed and the
		/// result trimmed. For example, "XStart" becomes "X".
		/// </summary>
		private void UpdateIsValidLicenceRemoteProperties()
		{
			foreach (RemoteFile rFile in RemoteProperties)
			{
				string rego = rFile.ReportType.Replace("Start", string.Empty);
				rego = rego.Replace("End", string.Empty);
				rFile.IsLive = Library.HasValidLicense(App.CurrentUser, rego.Trim());
			}
		}

		/// <summary>
		/// Stores the mode being left. Leaving Transfer empties the stack first, so history starts
		/// fresh, and a return through Back pushes nothing.
		/// </summary>
		private void AddStateToBackStack(int state)
		{
			if (_backStateStack == null)
			{
				_backStateStack = new Stack<int>();
				return;
			}
			if (Mode == (int)EditMode.Transfer)
			{
				_backStateStack.Clear();
			}
			if (_isStatePrevious)
			{
				_isStatePrevious = false;
				return;
			}
			_backStateStack.Push(state);
		}

		/// <summary>
		/// Each file is prompted for unless an earlier prompt chose apply-to-all. After a cancel,
		/// the remaining files are dropped from the list. Files in a row with the same type are
		/// sent as one batch. For example, Start, Start, End produces [f1,f2] as Start and then
		/// [f3] as End.
		/// </summary>
		private void SendAs(List<LibraryItem> files)
		{
			if (files == null || files.Count == 0)
			{
				return;
			}

			MobilePropertyType reportType = MobilePropertyType.Default;
			MobilePropertyType listType = reportType;

			bool doForNextInspection = false;
			List<LibraryItem> libraryItems = new List<LibraryItem>();
			bool doNotProceed = false;

			for (int i = 0; i < files.Count; i++)
			{
				LibraryItem file = files[i];
				ReportTypeViewModel.ReportStatusType currentReportType = ReportTypeViewModel.ReportStatusType.NotCommeted;

				bool hasEndComments = file.HasEndComments();
				bool hasStartComments = file.HasStartComments();

				if (hasStartComments && hasEndComments)
				{
					currentReportType = ReportTypeViewModel.ReportStatusType.StartAndEndCommented;
				}
				else if (hasEndComments)
				{
					currentReportType = ReportTypeViewModel.ReportStatusType.EndCommented;
				}
				else if (hasStartComments)
				{
					currentReportType = ReportTypeViewModel.ReportStatusType.StartCommented;
				}

				if (doNotProceed)
				{
					RemoveFromRemoteList(file.FileFullName);
					continue;
				}

				if (!doForNextInspection)
				{
					// The number of files still to come is passed so the dialog can offer to apply
					// the answer to them.
					doNotProceed = ShowReportTypePrompt(file, ref reportType, out doForNextInspection, currentReportType, files.Count - (i + 1)) == false;

					if (doNotProceed)
					{
						RemoveFromRemoteList(file.FileFullName);
						continue;
					}

					// Pauses briefly after each prompt before the next file is handled.
					Thread.Sleep(20);
				}

				// When End is chosen for a file that has only start comments, those comments are
				// first copied into the end section.
				if (reportType == MobilePropertyType.End && hasStartComments && hasEndComments == false)
				{
					file.SaveStartCommentsToEnd();
				}

				if (libraryItems.Any() && listType != reportType)
				{
					DownloadLibraryItems(libraryItems, listType);
					libraryItems = new List<LibraryItem>();
				}
				listType = reportType;
				libraryItems.Add(file);
			}

			if (libraryItems.Any())
			{
				DownloadLibraryItems(libraryItems, listType);
			}
		}

		/// <summary>
		/// Returns false when the dialog has no view model or was cancelled. A true dialog result
		/// means Start, and any other result means End. The apply-all checkbox is read even when
		/// the dialog is cancelled.
		/// </summary>
		private bool ShowReportTypePrompt(LibraryItem file, ref MobilePropertyType result, out bool doForNextInspection, ReportTypeViewModel.ReportStatusType commentedStatus, int numOfInspectionsRemainingToPrompt)
		{
			doForNextInspection = false;

			ReportTypePrompt dlg = new ReportTypePrompt(file, numOfInspectionsRemainingToPrompt) { Owner = System.Windows.Application.Current.MainWindow, ShowInTaskbar = false };
			ReportTypeViewModel vm = dlg.DataContext as ReportTypeViewModel;

			if (vm == null)
			{
				return false;
			}

			vm.setReportStatus(commentedStatus);

			DisableBackgroundVisibility = System.Windows.Visibility.Visible;
			bool? bRetV = dlg.ShowDialog();
			bool bResult = bRetV != null && bRetV.Value;
			DisableBackgroundVisibility = System.Windows.Visibility.Collapsed;

			doForNextInspection = dlg.IsCheckedApplyAll;
			if (vm.IsCancelled)
			{
				return false;
			}

			result = bResult ? MobilePropertyType.Start : MobilePropertyType.End;

			return true;
		}

		/// <summary>
		/// Back is enabled except in Transfer. Create and Copy reset the save folder, the
		/// "Untitled.frm" name and the inspection type, and clear the explorer selection. Every
		/// non-Transfer mode clears the preview and shows the transfer caption.
		/// </summary>
		private void ResetEditMode()
		{
			EditMode editMode = (EditMode)Mode;
			IsBackEnabled = true;

			switch (editMode)
			{
				case EditMode.Transfer:
					ButtonText = BUTTON_TEXT_1;
					IsBackEnabled = false;
					return;
				case EditMode.Create:
				case EditMode.Copy:
					NewSaveDirectory = Explorer2.CurrentDirectory.Path;
					NewFileName = "Untitled.frm";
					NewInspectionType = (int)InspectionType.Default;
					ClearSelectedFiles();
					break;
			}

			PreviewForm = null;
			ButtonText = BUTTON_TEXT_2;
		}

		private void ClearSelectedFiles()
		{
			if (SelectedFiles == null)
			{
				return;
			}

			foreach (DirInfo o in SelectedFiles)
			{
				o.IsSelected = false;
			}
		}

		/// <summary>
		/// Runs in Copy mode only. Zero or several selected items clear the preview, a single
		/// folder leaves it unchanged, and a single file is previewed on a background thread.
		/// </summary>
		private void SetPreviewFormFromSelected()
		{
			if (Mode != (int)EditMode.Copy)
			{
				return;
			}

			if (SelectedFiles == null || SelectedFiles.Count != 1)
			{
				RunSetPreviewForm(null);
				return;
			}

			if (SelectedFiles[0].DirType != DirObjectType.File)
			{
				return;
			}

			RunSetPreviewForm(SelectedFiles[0].Path);
		}

		/// <summary>
		/// The existence check is repeated because moving to another folder can turn the overwrite
		/// warning on or off.
		/// </summary>
		private void UpdateSaveLocation()
		{
			if (Mode != (int)EditMode.Create && Mode != (int)EditMode.Copy)
			{
				return;
			}

			NewSaveDirectory = Explorer2.CurrentDirectory.Path;

			CheckNewFilePath();
		}

		/// <summary>
		/// An existing entry for the same path is replaced when it is loading, invalid or waiting
		/// for an address, and kept otherwise. The lookup runs on the calling thread, and the list
		/// is changed inside UiInvoke. The result is rFile, which the UI step sets to null after a
		/// removal, or otherwise the new entry.
		/// </summary>
		private RemoteFile AddToRemoteList(RemoteFile remoteFile)
		{
			RemoteFile rFile = FindFileInRemoteList(remoteFile.LocalPCFilePath);

			bool removeFile = rFile != null && (rFile.Task == RemoteFile.Tasks.LoadingFile || rFile.Task == RemoteFile.Tasks.InValid || rFile.Task == RemoteFile.Tasks.InsertAddress);

			App.UiInvoke(() =>
			{
				if (removeFile)
				{
					RemoteProperties.Remove(rFile);
					rFile = null;
				}
				remoteFile.IsSelected = true;


				if (rFile == null)
				{
					RemoteProperties.Add(remoteFile);
				}
			});

			return rFile ?? remoteFile;
		}

		/// <summary>
		/// Matches paths with an ordinal, case-insensitive comparison and removes every match.
		/// </summary>
		private void RemoveFromRemoteList(string localFilePath)
		{
			RemoteProperties.RemoveAll(r => string.Compare(r.LocalPCFilePath, localFilePath, StringComparison.OrdinalIgnoreCase) == 0);
		}

		/// <summary>
		/// All entries are deselected before a new batch, so afterwards only the entries
		/// AddToRemoteList adds are selected.
		/// </summary>
		private void RemoteFileListClearSelected()
		{
			if (RemoteProperties == null)
			{
				return;
			}

			var selectedRemoteFiles = RemoteProperties.Where(rf => rf.IsSelected);

			foreach (var remoteFile in selectedRemoteFiles)
			{
				remoteFile.IsSelected = false;
			}
		}

		/// <summary>
		/// Returns null for a blank path. Otherwise it returns the first entry whose path matches
		/// with a current-culture, case-insensitive comparison.
		/// </summary>
		private RemoteFile FindFileInRemoteList(string localPcFilePath)
		{
			if (string.IsNullOrWhiteSpace(localPcFilePath))
			{
				return null;
			}

			RemoteFile rFile = null;

			if (RemoteProperties.Count > 0)
			{
				rFile = RemoteProperties.FirstOrDefault(rf => string.Compare(rf.LocalPCFilePath, localPcFilePath, StringComparison.CurrentCultureIgnoreCase) == 0);
			}

			return rFile;
		}

		/// <summary>
		/// Only entries that are idle or have failed are taken. Each entry's temporary path is its
		/// own path, or the same file name inside destFolder. Entries that need a save prompt go
		/// ahead only when the dialog is accepted. Each accepted entry gets its own retrieve task.
		/// </summary>
		private void PrepPareFilesForUpload(IEnumerable<RemoteFile> files, string destFolder = "")
		{
			List<RemoteFile> list = new List<RemoteFile>();
			var filteredFiles = files.Where(file => file.Task == RemoteFile.Tasks.Nothing || file.Task == RemoteFile.Tasks.Failed);

			foreach (RemoteFile file in filteredFiles)
			{
				file.TempLocalPCPath = file.LocalPCFilePath;
				if (string.IsNullOrWhiteSpace(destFolder) == false)
				{
					string fileName = Path.GetFileName(file.TempLocalPCPath);
					file.TempLocalPCPath = Path.Combine(destFolder, fileName);
				}

				if (file.ShouldPromptForSave() == false || ShowSavePropertyDialog(file))
				{
					file.Task = RemoteFile.Tasks.RetrieveFromDevice;
					list.Add(file);
				}
			}

			//First do finalised properties, then sort by Date, Address (descending), Type
			foreach (RemoteFile file in list.OrderByDescending(x => x.IsFinalised).ThenBy(x => x.Date).ThenByDescending(x => x.Address).ThenBy(x => x.ReportType))
			{
				_syncManager.AddTask(new Task(RemoteFile.Tasks.RetrieveFromDevice, file));
			}
		}

		/// <summary>
		/// Returns true only when the dialog itself returns true. An exception is logged and
		/// treated as a refusal. The dialog is disposed whatever the result.
		/// </summary>
		private bool ShowSavePropertyDialog(RemoteFile file)
		{
			bool result = false;
			DisableBackgroundVisibility = System.Windows.Visibility.Visible;
			SavePropertyDialog dlg = new SavePropertyDialog(file);
			try
			{
				dlg.Owner = System.Windows.Application.Current.MainWindow;
				dlg.ShowActivated = true;
				dlg.ShowInTaskbar = false;

				bool? retV = dlg.ShowDialog();
				if (retV != null) { result = retV.Value; }
			}
			catch (Exception excep)
			{
				DebugLogger.Logger.Append(excep);
				result = false;
			}
			dlg.Dispose();
			dlg = null;
			DisableBackgroundVisibility = System.Windows.Visibility.Hidden;
			return result;
		}

		/// <summary>
		/// Runs on a pool thread from the upload-complete event. Mobile files are turned into
		/// forms, entries that reached Completed are queued for remote deletion, and then the
		/// queued tasks are run.
		/// </summary>
		private void SaveUploadedFiles(object arg)
		{
			if (!(arg is List<RemoteFile> list))
			{
				return;
			}

			_syncManager.FileManager.MobileFileToZALDERENForm(list);

			RemoveUploadedFiles(list.Where(x => x.Task == RemoteFile.Tasks.Completed).ToList());

			_syncManager.RunTasks();
		}

		private void RemoveUploadedFiles(IList<RemoteFile> list)
		{
			if (list == null || list.Count == 0)
			{
				return;
			}

			foreach (RemoteFile file in list)
			{
				file.Task = RemoteFile.Tasks.DeleteRemoteFile;
			}

			_syncManager.AddTask(new Task(RemoteFile.Tasks.DeleteRemoteFile, list));
		}

		/// <summary>
		/// Restores the entries that were saved at the last shutdown. The saved file is then
		/// deleted so the same entries are not loaded twice.
		/// </summary>
		private void LoadPendingDownloads()
		{
			List<RemoteFile> pendingDownloads = RemoteFile.LoadPendingDownloads(App.CurrentUser.CurrentUserSettings.MobileInspectionPath);
			if (pendingDownloads == null)
			{
				return;
			}

			foreach (RemoteFile remoteFile in pendingDownloads)
			{
				RemoteProperties.Add(remoteFile);
			}

			RemoteFile.DeletePendingDownloadFile(App.CurrentUser.CurrentUserSettings.MobileInspectionPath);
		}

		private void SavePendingDownloads()
		{
			List<RemoteFile> list = GetPendingDownloads();

			RemoteFile.SavePendingDownloads(App.CurrentUser.CurrentUserSettings.MobileInspectionPath, list);
		}

		/// <summary>
		/// An entry counts as pending when it is not yet on the device and is still waiting to be
		/// sent or waiting for an address.
		/// </summary>
		private List<RemoteFile> GetPendingDownloads()
		{
			List<RemoteFile> list = RemoteProperties.Where(r => r.ExistsOnRemote == false && (r.Task == RemoteFile.Tasks.SendToDevice || r.Task == RemoteFile.Tasks.InsertAddress)).ToList();
			return list;
		}

		/// <summary>
		/// Load calls this with the paths from Program.PendingInspections, split on '|'.
		/// </summary>
		public void LoadPendingInspections(string[] pendingInspections)
		{
			if (pendingInspections == null)
			{
				return;
			}

			DownloadFiles(pendingInspections);
		}

		/// <summary>
		/// Form loading runs on the thread pool, and SetAvaiableFormsList moves the result back
		/// onto the UI thread.
		/// </summary>
		private void LoadForms(LicenseDefinition selectedPackage)
		{
			ThreadPool.QueueUserWorkItem(LoadFormsWork, selectedPackage);
		}

		/// <summary>
		/// The package is looked up by code among the valid licences. A missing package or a
		/// missing licence gives an empty list. Otherwise only the forms that local settings mark
		/// as expandable are listed.
		/// </summary>
		private void LoadFormsWork(object state)
		{
			LicenseDefinition strSelectedPackage = state as LicenseDefinition;
			if (strSelectedPackage == null)
			{
				SetAvaiableFormsList(null);
				return;
			}

			LicenseDefinition rego = _userProfile.ValidLicenses.Find(r => string.CompareOrdinal(r.Code, strSelectedPackage.Code) == 0);
			if (rego == null)
			{
				SetAvaiableFormsList(null);
				return;
			}

			List<string> expandableForms = rego.FormNames.Where(strFormName => _userProfile.LocalSettings.IsExpandable(strFormName)).ToList();

			SetAvaiableFormsList(expandableForms);
		}

		private void SetAvaiableFormsList(IList<string> forms)
		{
			App.UiInvoke(() =>
			{
				if (forms != null)
				{
					AvailableForms = new ObservableCollection<string>(forms);
					return;
				}

				AvailableForms = new ObservableCollection<string>();
			});
		}

		/// <summary>
		/// Creates a blank temporary form with the template's title, shows it as the preview and
		/// guesses its inspection type. Execute_SaveNewInspection later moves this temporary file
		/// to the chosen path.
		/// </summary>
		private void SetPreviewFormFromTemplate(string formType)
		{
			if (string.IsNullOrWhiteSpace(formType))
			{
				return;
			}

			string title = UserProfile.SingletonInstance.LocalSettings.GetFormTitle(formType);
			string localPath = Tools.createTempFileName(".frm");

			ZALDERENFormFile.MakeZALDERENFormFile(localPath, title);

			LibraryItem item = _syncManager.FileManager.ToLibraryItem(localPath);
			item.IsInPreviewMode = true;

			PreviewForm = item;

			SetNewInspectionType(item);
		}

		/// <summary>
		/// Nothing changes when there are no valid licences. Otherwise the package list is rebuilt,
		/// and outside Transfer mode the first package is selected, which loads its forms.
		/// </summary>
		private void SetAvailablePackages()
		{
			if (_userProfile.ValidLicenses.Count == 0)
			{
				return;
			}

			AvailablePackages = new ObservableCollection<LicenseDefinition>(_userProfile.ValidLicenses);
			if (Mode != (int)EditMode.Transfer)
			{
				SelectedPackage = AvailablePackages[0];
			}
		}

		/// <summary>
		/// An empty LastRegoUsed, or a value that is not found, selects index 0. For example, with
		/// regos whose client numbers are A, B and C, a stored "b" selects index 1 because the
		/// match ignores case.
		/// </summary>
		private void SetLastRego()
		{
			if (CurrentUser == null)
			{
				return;
			}

			if (string.IsNullOrWhiteSpace(_userProfile.CurrentUserSettings.LastRegoUsed))
			{
				SelectedRegoIndex = 0;
				return;
			}

			string lastRego = _userProfile.CurrentUserSettings.LastRegoUsed;

			int foundIndex = _userProfile.MiraTixRegos.FindIndex(r => string.Compare(r.ClientNum, lastRego, StringComparison.OrdinalIgnoreCase) == 0);

			if (foundIndex == -1)
			{
				foundIndex = 0;
			}

			SelectedRegoIndex = foundIndex;
		}

		/// <summary>
		/// args[0] must be a string array, and args[1] is an optional MobilePropertyType. Only
		/// existing forms files are handled. Each file first gets a loading entry, and files
		/// already listed under another task are just selected. When no type was given, files whose
		/// form has both start and end templates are deferred to SendAs. The rest are prepared on
		/// this worker.
		/// </summary>
		private void PrepareInspectionsForDownload(object arg)
		{
			try
			{
				object[] args = arg as object[];
				string[] inspectionFiles = args?[0] as string[];
				if (inspectionFiles == null || inspectionFiles.Length == 0)
				{
					return;
				}

				MobilePropertyType reportType = MobilePropertyType.Default;
				if (args.Length > 1 && args[1] is MobilePropertyType)
				{
					reportType = (MobilePropertyType)args[1];
				}

				List<LibraryItem> requiresUserDecision = new List<LibraryItem>();

				RemoteFileListClearSelected();

				List<LibraryItem> filesIn = new List<LibraryItem>();

				foreach (string file in inspectionFiles.Where(x => ZALDERENFileManager.IsPathAnZALDERENFormsFile(x) && File.Exists(x)))
				{
					RemoteFile loadPlaceHolder = AddLoadingPlaceHolderToRemoteList(file);
					if (loadPlaceHolder.Task != RemoteFile.Tasks.LoadingFile)
					{
						loadPlaceHolder.IsSelected = true;
						continue;
					}
					LibraryItem li = null;
					try
					{
						li = _syncManager.FileManager.ToLibraryItem(file);
					}
					catch (Exception excep)
					{
						App.UiInvoke(() =>
						{
							RemoteProperties.Remove(loadPlaceHolder);
							MessageBox.Show(excep.Message, "Can Not Open File");
						});
						continue;
					}
					if (reportType == MobilePropertyType.Default && _userProfile.LocalSettings.HasStartAndEndPropertyTemplates(li.FormType))
					{
						requiresUserDecision.Add(li);
						continue;
					}

					filesIn.Add(li);
				}
				if (filesIn.Any())
				{
					// Called directly rather than queued, because this code already runs on a pool
					// thread.
					PrepareLibraryItemsForDownload(new object[] {filesIn, reportType});
				}

				if (requiresUserDecision.Any())
				{
					// SendAs shows dialogs, so it is posted to the UI dispatcher at Input priority
					// with the deferred files.
					System.Windows.Application.Current.Dispatcher.BeginInvoke(new SendAsCallBack(SendAs), System.Windows.Threading.DispatcherPriority.Input, requiresUserDecision);
				}

			}
			catch (Exception e)
			{
				DebugLogger.Logger.Append(e);
			}
		}

		/// <summary>
		/// The temporary entry carries today's date as dd/MM/yyyy and the file path, so
		/// AddToRemoteList can find it and replace it later.
		/// </summary>
		private RemoteFile AddLoadingPlaceHolderToRemoteList(string filePath)
		{
			RemoteFile loadingPlaceHolder = new RemoteFile
			{
				Task = RemoteFile.Tasks.LoadingFile,
				Date = DateTime.Today.ToString("dd/MM/yyyy"),
				LocalPCFilePath = filePath
			};

			return AddToRemoteList(loadingPlaceHolder);
		}

		/// <summary>
		/// Returns true when the property is valid. Otherwise the entry gets the file path and form
		/// type. Its task becomes InValid for the invalid report type, and InsertAddress for any
		/// other type so an address can be added.
		/// </summary>
		private bool SetInvalidProperty(LibraryItem li, RemoteFile remoteFile)
		{
			if (_syncManager.FileManager.ValidateProperty(li))
			{
				return true;
			}

			remoteFile.Address = string.Empty;
			remoteFile.FilePath = li.FileFullName;
			remoteFile.LocalPCFilePath = li.FileFullName;
			remoteFile.ReportType = li.FormType;
			remoteFile.Task = RemoteFile.Tasks.InValid;

			if (remoteFile.ReportType != "INVALID REPORT TYPE")
			{
				remoteFile.Task = RemoteFile.Tasks.InsertAddress;
			}

			return false;
		}

		private void DownloadLibraryItems(List<LibraryItem> files, MobilePropertyType reportType)
		{
			object[] args = { files, reportType };
			ThreadPool.QueueUserWorkItem(PrepareLibraryItemsForDownload, args);
		}

		/// <summary>
		/// args[0] is the list of items and args[1] is the report type. An invalid item is listed
		/// with its marker task and not sent. An item whose mobile file cannot be made is skipped.
		/// Every other item becomes a SendToDevice entry, and all of them go into a single send
		/// task.
		/// </summary>
		private void PrepareLibraryItemsForDownload(object args)
		{
			try
			{
				object[] arr = args as object[];
				if (arr == null || (arr.Length < 2))
				{
					return;
				}

				var files = arr[0] as List<LibraryItem>;
				var reportType = (MobilePropertyType)arr[1];

				if (files == null)
				{
					return;
				}

				List<RemoteFile> sendFilesList = new List<RemoteFile>();

				RemoteFileListClearSelected();

				// download all Docs in LibraryItem object
				foreach (LibraryItem li in files)
				{
					RemoteFile rf = new RemoteFile();

					if (!SetInvalidProperty(li, rf))
					{
						AddToRemoteList(rf);
						continue;
					}

					Property p = _syncManager.FileManager.ToProperty(li, reportType);
					if (_syncManager.FileManager.MakeMobileFile(p, li.FileName) == false)
					{
						continue;
					}

					rf = (RemoteFile)p;
					rf.Task = RemoteFile.Tasks.SendToDevice;
					rf.PropertyType = reportType;
					AddToRemoteList(rf);
					sendFilesList.Add(rf);
				}

				if (sendFilesList.Any())
				{
					_syncManager.AddTask(new Task(RemoteFile.Tasks.SendToDevice, sendFilesList));
				}
			}
			catch (Exception excep)
			{
				DebugLogger.Logger.Append(excep);
			}
		}

		/// <summary>
		/// Pinned folders are loaded from the user's settings path. Dropping remote-file data on
		/// the explorer calls Execute_SaveAsClick with the drop information. Each menu item gets an
		/// opening callback that decides whether it shows each time the menu opens.
		/// </summary>
		private void InitExplorer()
		{
			Explorer2.PinnedItems = new ObservableCollection<PinnedItem>(PinnedItem.LoadFavouriteItems(((User)_userProfile).UserSettingsPath));

			DelegateCommand<object> cmd = new DelegateCommand<object>(Execute_SaveAsClick);

			Explorer2.RegisterToDropFormat(RemoteFile.RemoteFileDataFormat, cmd);

			Explorer2.SetCurrentDirectoryFromPath(_userProfile.CurrentUserSettings.DefaultZALDERENFormsFolder);

			CustomContextMenuItem sep = new CustomContextMenuItem(new System.Windows.Controls.Separator() { Name = "DLSepPrint" }, PrintFilesIsOpeningAction);
			Explorer2.Menu.AddItem(sep);

			System.Windows.Controls.MenuItem miPDF = new System.Windows.Controls.MenuItem() { Header = "Print to PDF", Name = "miPDF", Icon = null, Command = PDFFormCommand };
			CustomContextMenuItem pdfMenuItem = new CustomContextMenuItem(miPDF, PrintFilesIsOpeningAction);
			Explorer2.Menu.AddItem(pdfMenuItem);

			System.Windows.Controls.MenuItem miPrint = new System.Windows.Controls.MenuItem() { Header = "Print", Name = "miPrint", Icon = null, Command = PrintFormCommand };
			CustomContextMenuItem printMenuItem = new CustomContextMenuItem(miPrint, PrintFilesIsOpeningAction);
			Explorer2.Menu.AddItem(printMenuItem);

			CustomContextMenuItem separator = new CustomContextMenuItem(new System.Windows.Controls.Separator() { Name = "DLSep" }, DownloadFilesIsOpeningAction);
			Explorer2.Menu.AddItem(separator);

			System.Windows.Controls.MenuItem miDownload = new System.Windows.Controls.MenuItem()
			{
				Header = "Download To Remote Device",
				Name = "miDownload",
				Icon = downloadIcon,
				Command = DowloadFiles_Command
			};

			CustomContextMenuItem menuItem = new CustomContextMenuItem(miDownload, DownloadFilesIsOpeningAction);

			Explorer2.Menu.AddItem(menuItem);
		}

		/// <summary>
		/// Setup runs in this order: the user name is set, the update check starts on a pool
		/// thread, the IP address and explorer are prepared, and the dictionary update is applied.
		/// Sync handlers and the service come next, then TCP listening. The rego is chosen before
		/// saved downloads are restored, and startup inspections are queued last.
		/// </summary>
		public void Load()
		{
			System.Windows.Application.Current.MainWindow.ForceCursor = true;
			CurrentUser = ((User)_userProfile).Username;

			ThreadPool.QueueUserWorkItem(o => {
				_autoUpdate = AutoUpdateWrapper.SingletonInstance;
				_autoUpdate.UpdatePending += _autoUpdate_UpdatePending;
				_autoUpdate.CheckForUpdate();
			});

			var first = Tools.GetFirstValidIPAddress();
			if (first != null)
			{
				IPAddress = first.ToString();
			}

			InitExplorer();

			ZALDERENDictionaryManager.ApplyUpdateZALDERENDictionary(Path.Combine(Paths.ExecutionDirectory, "AdminDictionaries", "ZALDERENDictionary.dic"),
				App.CurrentUser.AdminPath);

			// The handlers are attached before InitService and ConnectToService run, so events
			// raised while the service starts reach them.
			_syncManager.FileUploadCompleted += _syncManager_FileUploadCompleted;
			_syncManager.RemoteDeviceConnectionStatusChanged += _syncManager_RemoteDeviceConnectionStatusChanged;
			_syncManager.SyncServiceCommandStatusChanged += _syncManager_SyncServiceCommandStatusChanged;
			_syncManager.InitService();
			_syncManager.FileManager.CurrentUser = _userProfile;
			_syncManager.ConnectToService();
			_syncManager.InstructionSet = RemoteProperties;

			_syncManager.InitTcpConnections();
			// The result of starting the listener is kept on App, and TCPPortIsListening reads it
			// from there.
			App.IsListeningOnTCPPort = _syncManager.BeginTcpListening(Convert.ToInt32(TCPPort));

			SetLastRego();
			LoadPendingDownloads();

			UpdateTemplates();

			//cleanup trash folder..
			_syncManager.FileManager.CleanUpTrashAsync();
			_syncManager.FileManager.CleanUpLooseFilesAsync();

			if (!string.IsNullOrWhiteSpace(Program.PendingInspections))
			{
				LoadPendingInspections(Program.PendingInspections.Split('|'));
			}

			RefreshBindings();
		}

		/// <summary>
		/// The .frm extension is added only for this check, not to NewFileName. For example,
		/// "Report" is checked as "Report.frm" inside NewSaveDirectory. A blank name or folder
		/// hides the warning.
		/// </summary>
		public void CheckNewFilePath()
		{
			string tmp = NewFileName;

			if (string.IsNullOrWhiteSpace(tmp) || string.IsNullOrWhiteSpace(NewSaveDirectory))
			{
				IsWarningVisible = false;
				return;
			}

			if (string.Compare(Path.GetExtension(tmp), ".frm", StringComparison.OrdinalIgnoreCase) != 0)
			{
				tmp = tmp + ".frm";
			}

			string newFilePath = Path.Combine(NewSaveDirectory, tmp);

			WarningMsg = WARNING_FILEEXISTS;
			IsWarningVisible = File.Exists(newFilePath);
		}

		/// <summary>
		/// An empty property name announces a change to every property, so all bindings refresh.
		/// </summary>
		public void RefreshBindings()
		{
			RaisePropertyChanged(string.Empty);
		}
		#endregion

		#region DownloadFiles Methods
		/// <summary>
		/// The menu item is visible only in Transfer mode. It is enabled when at least one selected
		/// item is a forms file.
		/// </summary>
		public void DownloadFilesIsOpeningAction(object arg)
		{
			var mi = (arg as CustomContextMenuItem)?.Item as System.Windows.Controls.Control;
			if (mi == null)
			{
				return;
			}

			mi.Visibility = Mode == (int)EditMode.Transfer ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
			mi.IsEnabled = GetIfDownloadIsEnabled();
		}

		private bool GetIfDownloadIsEnabled()
		{
			if (SelectedFiles == null)
			{
				return false;
			}

			return SelectedFiles.Any(x => x.DirType == DirObjectType.File && x.IsSelected && ZALDERENFileManager.IsPathAnZALDERENFormsFile(x.Path));
		}

		/// <summary>
		/// The getter returns a new command object on every read.
		/// </summary>
		public ICommand DowloadFiles_Command
		{
			get { return new CustomCommand(DownloadSelectedFiles); }
		}

		public void DownloadSelectedFiles()
		{
			if (SelectedFiles == null)
			{
				return;
			}

			// The paths of all selected items are passed on. PrepareInspectionsForDownload then
			// drops anything that is not an existing forms file.
			DownloadFiles(SelectedFiles.Select(file => file.Path).ToArray());
		}

		/// <summary>
		/// Work is queued on the thread pool. The Default type lets SendAs ask the user about forms
		/// that have both start and end templates.
		/// </summary>
		public void DownloadFiles(string[] files, MobilePropertyType type = MobilePropertyType.Default)
		{
			ThreadPool.QueueUserWorkItem(PrepareInspectionsForDownload, new object[] { files, type });
		}
		#endregion DownloadFiles Methods

		#region PrintFiles Methods
		/// <summary>
		/// Visible when no selected item is a non-forms file, which includes the case where nothing
		/// is selected.
		/// </summary>
		public void PrintFilesIsOpeningAction(object arg)
		{
			var mi = (arg as CustomContextMenuItem)?.Item as System.Windows.Controls.Control;
			if (mi == null)
			{
				return;
			}

			mi.Visibility = SelectedFiles != null && !SelectedFiles.Any(x => x.IsSelected && !ZALDERENFileManager.IsPathAnZALDERENFormsFile(x.Path))
				? System.Windows.Visibility.Visible
				: System.Windows.Visibility.Collapsed;
		}

		public ICommand PrintFormCommand
		{
			get { return new DelegateCommand(PrintForm); }
		}

		public ICommand PDFFormCommand
		{
			get { return new DelegateCommand(PdfForm); }
		}

		private void PrintForm()
		{
			PrintSelectedForms("/P");
		}

		private void PdfForm()
		{
			PrintSelectedForms("/PDF");
		}

		/// <summary>
		/// The path list is built as "|a|b", and the leading '|' is removed. The flag is appended
		/// with no separator, so two files printed to PDF give "a|b/PDF".
		/// </summary>
		private void PrintSelectedForms(string flag)
		{
			if (SelectedFiles == null || SelectedFiles.Count == 0)
			{
				return;
			}

			string filesList = SelectedFiles.Aggregate(string.Empty, (current, file) => current + "|" + file.Path);
			try
			{
				filesList = filesList.Remove(0, 1);

				Process inspProc = new Process();
				inspProc.StartInfo.FileName = Path.Combine(RegistrySettings.ZALDERENFormsFolder, "ZALDERENForms.exe");
				inspProc.StartInfo.Arguments = filesList + flag;
				inspProc.EnableRaisingEvents = true;
				inspProc.Start();
			}
			catch (Exception excep)
			{
				DebugLogger.Logger.Append(excep);
			}
		}
		#endregion PrintFiles Methods

		#region Preview Methods Stuff
		/// <summary>
		/// Parsing runs on a low-priority background thread. A null path clears the preview.
		/// </summary>
		public void RunSetPreviewForm(string adlformFilePath)
		{
			Thread t = new Thread(SetPreviewForm);
			t.Priority = ThreadPriority.BelowNormal;
			t.IsBackground = true;
			t.Start(adlformFilePath);
		}

		private static readonly object SyncRoot = new object();

		private void LockToThreadSetPreviewForm(object adlformFilePath)
		{
			lock (SyncRoot)
			{
				SetPreviewForm(adlformFilePath);
			}
		}

		/// <summary>
		/// PreviewForm is always set in the finally block, even for invalid files. A file that is
		/// not a forms file, or that fails to load, gets an item marked with the invalid report
		/// type, and the inspection type becomes Invalid.
		/// </summary>
		private void SetPreviewForm(object adlformFilePath)
		{
			var filePath = adlformFilePath as string;

			if (string.IsNullOrWhiteSpace(filePath))
			{
				PreviewForm = null;
				return;
			}

			LibraryItem item = new LibraryItem();

			try
			{
				if (!ZALDERENFileManager.IsPathAnZALDERENFormsFile(filePath))
				{
					item.FormType = "INVALID REPORT TYPE";
					NewInspectionType = (int)InspectionType.Invalid;
					return;
				}

				item = _syncManager.FileManager.ToLibraryItem(filePath);

				if (item.FormType == null || item.FormType == "INVALID REPORT TYPE")
				{
					item.Address = string.Empty;
					item.TenantName = string.Empty;
					item.OwnerName = string.Empty;

					NewInspectionType = (int)InspectionType.Invalid;
					return;
				}
				SetNewInspectionType(item);
			}
			catch
			{
				item.FormType = "INVALID REPORT TYPE";
				NewInspectionType = (int)InspectionType.Invalid;
			}
			finally
			{
				item.IsInPreviewMode = true;
				PreviewForm = item;
			}
		}

		/// <summary>
		/// When start and end templates both exist, no comments means Start, start comments only
		/// means End, and any end comments mean Start. Otherwise Entry and Exit report types map
		/// directly and everything else maps to Default.
		/// </summary>
		private void SetNewInspectionType(LibraryItem libraryItem)
		{
			if (string.IsNullOrWhiteSpace(libraryItem?.FormType))
			{
				return;
			}

			if (_userProfile.LocalSettings.HasStartAndEndPropertyTemplates(libraryItem.FormType))
			{
				int ret = (int)InspectionType.Start;

				if (libraryItem.HasStartComments())
				{
					ret = (int)InspectionType.End;
				}
				if (libraryItem.HasEndComments())
				{
					ret = (int)InspectionType.Start;
				}

				NewInspectionType = ret;
				return;
			}

			switch (_userProfile.LocalSettings.GetReportType(libraryItem.FormType, true))
			{
				case FormDefinition.ReportType.Exit:
					NewInspectionType = (int)InspectionType.Exit;
					break;
				case FormDefinition.ReportType.Entry:
					NewInspectionType = (int)InspectionType.Entry;
					break;
				default:
					NewInspectionType = (int)InspectionType.Default;
					break;
			}
		}
		#endregion

		#region Event Handlers
		/// <summary>
		/// Saving and deleting the uploaded files is moved to the thread pool, off the thread that
		/// raised the event.
		/// </summary>
		private void _syncManager_FileUploadCompleted(IEnumerable<RemoteFile> files)
		{
			ThreadPool.QueueUserWorkItem(SaveUploadedFiles, files);
		}

		/// <summary>
		/// Status 1 shows the device uid, and any other value shows the waiting text. The filter is
		/// cleared on every change.
		/// </summary>
		private void _syncManager_RemoteDeviceConnectionStatusChanged(Int32 status, String uid)
		{
			SyncStatus = status == 1 ? $"Connected To: {uid}" : WAITING;
			RemoteDeviceHeaderText = SyncStatus;

			RemoteFileFilter = string.Empty;
		}

		/// <summary>
		/// Disconnected resets both texts to waiting. The listed statuses copy SyncStatus into the
		/// header. Any other status shows "Communicating...".
		/// </summary>
		private void _syncManager_SyncServiceCommandStatusChanged(Status status)
		{
			if (status == Status.Disconnected)
			{
				SyncStatus = RemoteDeviceHeaderText = WAITING;
				return;
			}

			if (status == Status.Connected || status == Status.Syncing || status == Status.TransferDone || status == Status.TransferFailed
				 || status == Status.CRUD || status == Status.CRUDDone)
			{
				RemoteDeviceHeaderText = SyncStatus;
				return;
			}

			RemoteDeviceHeaderText = "Communicating...";
		}
		#endregion Event Handlers

		#region Updating
		/// <summary>
		/// Raised by the updater. Continue mode makes ApplyUpdate pass "/c " when the application
		/// closes.
		/// </summary>
		void _autoUpdate_UpdatePending()
		{
			_applyUpdateOnClose = UpdateOnCloseMode.Continue;
		}

		/// <summary>
		/// Execute_UpdateClick passes false, so the mode is Run. Answering No leaves the mode set,
		/// so the update is still applied at the next close, just without a restart. Answering Yes
		/// asks for a restart and shuts down on the UI thread.
		/// </summary>
		void PromptForPendingUpdate(bool continueUpdate)
		{
			_applyUpdateOnClose = UpdateOnCloseMode.Run;

			if (continueUpdate)
			{
				_applyUpdateOnClose = UpdateOnCloseMode.Continue;
			}

			if (MessageBox.Show(System.Windows.Application.Current.MainWindow, "MiraTix has dectected that an update has been downloaded.\n\nWould you like to close MiraTix to apply the update?",
				    "Update Waiting to be Applied", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
			{
				_restartAfterupdate = false;
				return;
			}

			_restartAfterupdate = true;
			App.UiInvoke(Shutdown);
		}

		/// <summary>
		/// Does nothing in None mode. Otherwise it creates the running-flag file in the startup
		/// path and starts the updater process. The arguments depend on the close mode and the
		/// restart flag.
		/// </summary>
		private void ApplyUpdate()
		{
			if (_applyUpdateOnClose == UpdateOnCloseMode.None)
			{
				return;
			}

			File.Create(Path.Combine(App.CurrentUser.AppStartupPath, "AutoUpdateRunning.run"));

			//start SmartUpdater        
			Process proc = new Process();

			proc.StartInfo.FileName = "DaldaNor";
			string continueString = string.Empty;
			if (_applyUpdateOnClose == UpdateOnCloseMode.Continue)
			{
				continueString = "/c ";
			}

			proc.StartInfo.Arguments = continueString + "UPDATE_VERIFICATION_KEY_PLACEHOLDER";

			if (_restartAfterupdate)
			{
				proc.StartInfo.Arguments += " /r";
			}

			proc.Start();
		}

		/// <summary>
		/// Only ApplyUpdate and the update callbacks read or set these values.
		/// </summary>
		enum UpdateOnCloseMode
		{
			None = 0,
			Continue = 1,
			Run = 2
		}
		#endregion

		#region Delegates
		/// <summary>
		/// The delegate type that Dispatcher.BeginInvoke needs to post SendAs with its list of
		/// files.
		/// </summary>
		private delegate void SendAsCallBack(List<LibraryItem> files);
		#endregion Delegates

		/// <summary>
		/// Points the template manager at the MobileTemplates folder beside the executable and
		/// starts an asynchronous refresh. It runs on load and on every rego change.
		/// </summary>
		private static void UpdateTemplates()
		{
			TemplateManager.Instance.TemplatesFolder = Path.Combine(Paths.ExecutionDirectory, "MobileTemplates");
			TemplateManager.Instance.UpdateTemplatesAsync();
		}

		/// <summary>
		/// Logs the user off through PermissionsManager for this machine and Windows user when
		/// asked. It then disposes the sync manager and ends the WPF application.
		/// </summary>
		public static void Shutdown(bool logUserOff)
		{
			if (logUserOff)
			{
				UserProfile up = UserProfile.SingletonInstance;
				PermissionsManager pm = new PermissionsManager(up.AdminPath, Environment.MachineName, Environment.UserName);
				pm.LogoffUser(((User)up).UserID);
			}

			if (SyncManager.Instance != null)
			{
				SyncManager.Instance.Dispose();
			}

			System.Windows.Application.Current.Shutdown();
		}
	}
}
