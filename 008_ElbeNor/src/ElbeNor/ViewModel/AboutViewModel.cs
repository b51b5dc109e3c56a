/*
 * Shows the About window's assembly details, checks once for an update, and handles button
 * commands: closing, requesting an update, opening links, converting mobile report files, and
 * removing the current user's sync alias. The constructor starts a one-shot timer that later moves
 * onto the UI dispatcher to ask the update wrapper whether an update is required, and sets
 * UpdateText from the answer. Setting UpdateText also sets IsUpdateEnabled, so the apply button
 * only becomes active after the check finds an update.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Timers;
using System.Windows;
using System.Windows.Input;

using MiraTix.Common;
using MiraTix.Manager;
using MiraTix.Manager.Updating;

using ElbeNor.Utils;

using SolreRio;

using Microsoft.Win32;
using Microsoft.Windows.Controls;

using ViewModelSupport;

using Paths = MiraTix.Manager.Paths;
using MessageBox = Microsoft.Windows.Controls.MessageBox;

namespace ElbeNor.ViewModel
{
	/// <summary>
	/// A view model for the AboutWindow
	/// </summary>
	public class AboutViewModel : ViewModelBase
	{
		private const string UP_TO_DATE = "MiraTix is up to date";
		private const string APPLY_UPDATE = "APPLY UPDATE";

		private readonly AutoUpdateWrapper _autoUpdate;
		private readonly Timer _tmrUpdate;

		public bool? Result
		{
			get { return Get(() => Result); }
			set { Set(() => Result, value); }
		}

		public string Product
		{
			get { return Get(() => Product); }
			set { Set(() => Product, value); }
		}

		public string Ver
		{
			get { return Get(() => Ver); }
			set { Set(() => Ver, value); }
		}

		public string Copyright
		{
			get { return Get(() => Copyright); }
			set { Set(() => Copyright, value); }
		}

		public string Company
		{
			get { return Get(() => Company); }
			set { Set(() => Company, value); }
		}

		public string UpdateText
		{
			get { return Get(() => UpdateText); }
			set
			{
				Set(() => UpdateText, value);
				// The button is enabled only while the text equals APPLY_UPDATE, so "Checking for
				// updates..." and UP_TO_DATE both leave it disabled.
				IsUpdateEnabled = UpdateText == APPLY_UPDATE;
			}
		}

		public bool IsUpdateEnabled
		{
			get { return Get(() => IsUpdateEnabled); }
			set { Set(() => IsUpdateEnabled, value); }
		}

		public bool HasAlias
		{
			get { return Get(() => HasAlias); }
			set { Set(() => HasAlias, value); }
		}

		public AboutViewModel()
		{
			_autoUpdate = AutoUpdateWrapper.SingletonInstance;

			//display version stuff
			var version = Assembly.GetExecutingAssembly();

			var cc = version.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);

			if (cc.Length > 0)
			{
				var cp = cc[0] as AssemblyCopyrightAttribute;
				if (cp != null)
				{
					Copyright = cp.Copyright;
				}
			}

			cc = version.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);

			if (cc.Length > 0)
			{
				var cp = cc[0] as AssemblyCompanyAttribute;
				if (cp != null)
				{
					Company = cp.Company;
				}
			}

			Ver = version.GetName().Version.ToString();

			UpdateText = "Checking for updates...";

			// The check waits 1.5 seconds (1500 ms) after construction; the handler stops the
			// timer so it fires only once.
			_tmrUpdate = new Timer(1500);
			_tmrUpdate.Elapsed += _tmrUpdate_Elapsed;
			_tmrUpdate.Start();

			// Reads the static current user, so App.CurrentUser must already be loaded before this
			// view model is built.
			HasAlias = !string.IsNullOrWhiteSpace(App.CurrentUser.ZALDERENSyncAlias);
		}

		private void _tmrUpdate_Elapsed(object sender, ElapsedEventArgs e)
		{
			_tmrUpdate.Stop();
			// Elapsed is raised on a thread-pool thread, so the check is queued on the UI
			// dispatcher before UpdateText and its bound properties change.
			Application.Current.Dispatcher.BeginInvoke((Action)CheckUpdate);
		}

		private void CheckUpdate()
		{
			UpdateText = (_autoUpdate.isUpdateRequired()) ? APPLY_UPDATE : UP_TO_DATE;
		}

		/// <summary>
		/// Runs a process with the specified name in a shell
		/// </summary>
		/// <param name="file">name of process to run</param>
		private static void Shell(string file)
		{
			var process = new Process { StartInfo = { FileName = file } };
			try
			{
				process.Start();
			}
			catch
			{ }
		}

		public void Execute_CloseClick()
		{
			// Result stays null until a button is clicked: false means the window was closed and
			// true means an update was requested.
			Result = false;
		}

		public void Execute_MiteNorClick()
		{
			Shell(@"Http://www.vendor.example");
		}

		public void Execute_UpdateClick()
		{
			Result = true;
		}

		public void Execute_ZALDERENRemoteClick()
		{
			Process.Start(@"http://www.vendor.example/downloads/Tools/TeamViewerQS.exe");
		}

		public void Execute_ConvertMobileReport()
		{
			// Browsing starts in the "trash" subfolder of the user's mobile inspection path, and
			// several .adli files can be selected.
			var dlg = new OpenFileDialog
			{
				InitialDirectory = UserProfile.SingletonInstance.CurrentUserSettings.MobileInspectionPath + @"\trash",
				Multiselect = true,
				Filter = "ADLI Files|*.adli"
			};

			// ShowDialog returns a nullable bool; cancelling gives false and nothing is converted.
			if (!(dlg.ShowDialog().Value)) return;

			var fileManager = ZALDERENFileManager.FileManagerSingleton;

			// Set the cursor to wait: the P/L could take a while...
			Application.Current.MainWindow.Cursor = Cursors.Wait;

			var backgroundQueue = new BackgroundQueue();

			// Each selected file becomes one queued task that converts it in the background and
			// passes the resulting path to the callback, which runs on the UI thread.
			foreach (var task in dlg.FileNames.Select(file => new Task<string, string>(
				fileManager.convertMobileFileToZALDERENForms, file, o =>
				{
					App.UiInvoke(() =>
					{
						string a = o;
						// A blank result or a path with no file behind it counts as a failed
						// conversion; otherwise the produced file is opened.
						if (string.IsNullOrWhiteSpace(a) || !File.Exists(a))
						{
							MessageBox.Show($"failed to convert: {Path.GetFileName(file)} \nView Log for reason", @"Convert failed");
						}
						else
						{
							Shell(a);
						}
					});
				}
			)))
			{
				backgroundQueue.QueueTask(task);
			}

			// All done: put the mouse back to normal
			Application.Current.MainWindow.Cursor = Cursors.Arrow;
		}

		public void Execute_RemoveAlias()
		{
			if (string.IsNullOrWhiteSpace(App.CurrentUser.ZALDERENSyncAlias)) return;

			// Uses the same admin path lookup and fallback folder as App.LoadUser, so it edits the
			// same user store.
			string adminPath = PermissionUtils.GetAdminPath(Environment.CurrentDirectory);
			if (string.IsNullOrWhiteSpace(adminPath))
			{
				adminPath = Path.Combine(Paths.SharedDirectory, "AdminDictionaries");
			}
			var permManager = new PermissionsManager(adminPath, Environment.MachineName, Environment.UserName);
			User user = permManager.GetUser(App.CurrentUser.UserID);
			user.ZALDERENSyncAlias = string.Empty;
			// The alias is cleared on the stored user record and saved, then copied to the
			// in-memory profile so both agree.
			permManager.SaveUsers();

			App.CurrentUser.ZALDERENSyncAlias = user.ZALDERENSyncAlias;

			MessageBox.Show("Restart MiraTix for changes to take effect", "Alias Removed");

			// The alias is now empty, so HasAlias becomes false.
			HasAlias = !string.IsNullOrWhiteSpace(App.CurrentUser.ZALDERENSyncAlias);
		}
	}
}
