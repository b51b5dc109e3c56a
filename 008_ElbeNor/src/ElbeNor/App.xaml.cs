using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;

using TorvoVan;

using MiraTix.Common;
using MiraTix.Manager;

using ElbeNor.Model;
using ElbeNor.Themes;
using ElbeNor.Utils;

using ElneVo;

using ZenriTo;

using SolreRio;

using Microsoft.Shell;

using Paths = MiraTix.Manager.Paths;

namespace ElbeNor
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// <remarks>The App class extends Application and contains App specific logic.</remarks>
	/// </summary>
	public partial class App : Application, ISingleInstanceApp
	{
		/// <summary>
		/// Key for the single-instance check. A later launch with the same key passes its arguments
		/// to the running instance and exits.
		/// </summary>
		private const string Unique = "ElbeNor";

		public GlobalProperties GlobalProperties { get; } = new GlobalProperties();

		public bool IsDarkTheme { get; set; }

		/// <summary>
		/// Gets or sets the current user.
		/// </summary>
		/// <value>
		/// The current user.
		/// </value>
		public static UserProfile CurrentUser { get; set; }

		public static PermissionsManager UserManager { get; set; }

		public static bool IsListeningOnTCPPort { get; set; }

		/// <summary>
		/// Sets globalization info for whole application to English Australia, since it is expected we may make formatting mistakes otherwise
		/// Call before creating resources.resx
		/// </summary>
		public static void SetThreadToEnglishAustralia()
		{
			CultureInfo enAUCulture = new CultureInfo("en-AU");

			Thread.CurrentThread.CurrentCulture = enAUCulture;
			Thread.CurrentThread.CurrentUICulture = enAUCulture;
		}

		/// <summary>
		/// Changes the theme.
		/// </summary>
		/// <param name="uri">The uri.</param>
		public void ChangeTheme(Uri uri)
		{
			// The settings file is written only when the theme actually changes.
			if (!uri.ToString().Equals(CurrentUser.CurrentUserSettings.LiteTheme))
			{
				CurrentUser.CurrentUserSettings.LiteTheme = uri.ToString();
				CurrentUser.SaveUserSettingsFile();
			}
			ThemeManager.LoadColourScheme(uri);
		}

		/// <summary>
		/// Toggles between two themes
		/// </summary>
		public void ToggleTheme()
		{
			ChangeTheme(IsDarkTheme
				? new Uri("Themes/LightColours.xaml", UriKind.Relative)
				: new Uri("Themes/DarkColours.xaml", UriKind.Relative));
			// ChangeTheme does not touch IsDarkTheme, so it is flipped here after the switch.
			IsDarkTheme = !IsDarkTheme;
		}

		/// <summary>
		/// Performs a mehtod on the GUI Thread.
		/// </summary>
		/// <param name="a">Action to perfom on the GUI Thread.</param>
		public static void UiInvoke(Action a)
		{
			// Does nothing when there is no Application or dispatcher. Invoke blocks until the
			// action has run.
			System.Windows.Application.Current?.Dispatcher?.Invoke(a);
		}

		/// <summary>
		/// Performs a method witch accepts one parameter on the GUI Thread.
		/// </summary>
		/// <typeparam name="T">Action Parameter type.</typeparam>
		/// <param name="a">Action to perfom on the GUI Thread.</param>
		/// <param name="value">Action parameter.</param>
		public static void UiInvoke<T>(Action<T> a, T value)
		{
			System.Windows.Application.Current?.Dispatcher?.Invoke(() => a.Invoke(value));
		}

		/// <summary>
		/// Toggles the debug.
		/// </summary>
		public static void ToggleDebug()
		{
			DebugLogger.Logger.LogLevel = DebugLogger.Logger.LogLevel == LogLevel.OFF
				? LogLevel.DEBUG
				: LogLevel.OFF;
		}


		[STAThread]
		public static new int Main()
		{
			// check if there is a running first instance
			// With this check if a user starts our application, further instances won't start, but the focus will be given to the first instance.
			if (!SingleInstance<App>.InitializeAsFirstInstance(Unique))
				return 0;

			SetThreadToEnglishAustralia();

			var application = new App();

			// Loads App.xaml, which sets StartupUri, before Run is called.
			application.InitializeComponent();

			// Set folder name to MiteNor
			Paths.SetDirectories(@"MiteNor", "MiraTix");

			DebugLogger.SetDebugLoggerInstance("ElbeNor",
				Path.Combine(Paths.ExecutionDirectory, "Logs"),
				LogLevel.DEBUG);

			try
			{
				// fix for Terminal Server users saying "out of disk space" error because current directory was set ot C:\Windows\system32
				Environment.CurrentDirectory = Paths.ExecutionDirectory;
				// Starts the user interface
				// with running the application, we can still use the main-function (and the command arguments),
				// since we invoke the running application instead of overriding the main
				// that's how some of MiraTixs command arguments are handled
				DebugLogger.Logger.Append("Starting App", LogLevel.INFORMATION);

				// Blocks until the application shuts down.
				application.Run();
			}
			catch (Exception ex)
			{
				// Forces DEBUG so the exception is written even if logging had been switched off.
				DebugLogger.Logger.LogLevel = LogLevel.DEBUG;
				DebugLogger.Logger.Append(ex);
			}
			finally
			{
				// Releases the single-instance key on every exit path.
				SingleInstance<App>.Cleanup();
			}

			return 0;
		}

		#region ISingleInstanceApp Members

		/// <summary>
		/// Runs in the first instance when a later launch is started. It always returns true, even
		/// if handling the arguments fails.
		/// </summary>
		public bool SignalExternalCommandLineArgs(IList<string> args)
		{
			try
			{
				processCommandLineArgs(args);

				// Inspections are given as one '|' separated value.
				if (!String.IsNullOrWhiteSpace(Program.PendingInspections))
				{
					(MainWindow.DataContext as ViewModel.MainViewModel)?.LoadPendingInspections(Program.PendingInspections.Split('|'));
				}

				Current.MainWindow.Activate();
				Current.MainWindow.Focus();
			}
			catch (Exception ex)
			{
				DebugLogger.Logger.Append(ex);
			}
			return true;
		}

		#endregion

		static App()
		{
			// A static constructor runs before Main, so this takes the culture in effect before
			// SetThreadToEnglishAustralia changes it. Metadata can be overridden only once per
			// type.
			FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(
				System.Windows.Markup.XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));
		}

		protected override void OnStartup(StartupEventArgs e)
		{
			DebugLogger.Logger.LogLevel = LogLevel.DEBUG;

			try
			{
				processCommandLineArgs(e.Args);
			}
			catch (Exception ex)
			{
				DebugLogger.Logger.Append(ex);
			}

			// OverrideMetadata throws if called twice for the same type, so this must run only
			// once per process.
			setDefaultFrameRate(25);

			if (Utils.Tools.Tier < 2 || Environment.ProcessorCount < 4)
			{
				GlobalProperties.TurnOffAnimations = true;
			}

			// -1 means no user was chosen, or /u had a non-numeric value. The launcher is started
			// and base.OnStartup is skipped.
			if (Program.UserToLoad == -1)
			{
				StartValdaTra();
				return;
			}

			LoadCurrentUser();

			Utils.Tools.CleanUpOldLogs();

			base.OnStartup(e);
		}

		private static void setDefaultFrameRate(int frameRate)
		{
			Timeline.DesiredFrameRateProperty.OverrideMetadata(typeof(Timeline),
				new FrameworkPropertyMetadata { DefaultValue = frameRate });
		}

		private static void StartValdaTra()
		{
			var process = new Process { StartInfo = { FileName = "\"ValdaTra\"", Arguments = "MiraTix" } };
			try
			{
				process.Start();
			}
			catch (Exception ex)
			{
				DebugLogger.Logger.Append(ex);
			}
			finally
			{
				// Shuts down even when the launcher fails to start.
				Current.Shutdown();
			}
		}

		/// <summary>
		/// this is the main entry point for change of user (e.g. from the manage-users-view)
		/// </summary>
		public void LoadCurrentUser()
		{
			InitUser();
		}

		private void InitUser()
		{
			LoadUser();

			// The theme and licences load off the UI thread, after LoadUser has set CurrentUser.
			ThreadPool.QueueUserWorkItem(o =>
				{
					// The dark theme is the default when the user has none saved.
					string theme = "Themes/DarkColours.xaml";
					if (!string.IsNullOrWhiteSpace(CurrentUser.CurrentUserSettings.LiteTheme))
					{
						theme = CurrentUser.CurrentUserSettings.LiteTheme;
					}

					// Only the exact dark path sets IsDarkTheme. Any other value leaves it
					// unchanged.
					if (theme == "Themes/DarkColours.xaml")
					{
						IsDarkTheme = true;
					}
					ChangeTheme(new Uri(theme, UriKind.Relative));
					LoadPackages();
				}
			);
		}

		private void LoadUser()
		{
			string adminPath = PermissionUtils.GetAdminPath(Environment.CurrentDirectory);
			if (string.IsNullOrWhiteSpace(adminPath))
			{
				adminPath = Path.Combine(Paths.SharedDirectory, "AdminDictionaries");
			}
			var dict = new PermissionsManager(adminPath, Environment.MachineName, Environment.UserName);

			User tmp = dict.GetUser(Program.UserToLoad);
			// Unknown user id: hand off to the launcher, which shuts the app down. CurrentUser is
			// left unset.
			if (tmp == null)
			{
				StartValdaTra();
				return;
			}
			CurrentUser = UserProfile.SetSingletonInstance(tmp, Environment.CurrentDirectory, Environment.MachineName);

			var fileUtils = new FileFunctions(Environment.MachineName, tmp.Username);
			CurrentUser.LocalSettings = new SettingsManager(Paths.ExecutionDirectory, fileUtils);
			CurrentUser.FileUtils = fileUtils;

			if (!Directory.Exists(CurrentUser.CurrentUserSettings.LocalPhotosFolder))
			{
				try
				{
					Directory.CreateDirectory(CurrentUser.CurrentUserSettings.LocalPhotosFolder);
				}
				catch (Exception ex)
				{
					DebugLogger.Logger.Append(ex);

					// If the photos folder cannot be created, the setting is cleared instead of
					// aborting the load.
					CurrentUser.CurrentUserSettings.LocalPhotosFolder = string.Empty;
				}
			}

			CurrentUser.AdminPath = adminPath;

			// If user's TCP port number is empty, set it to its default or something...
			if (String.IsNullOrWhiteSpace(CurrentUser.CurrentUserSettings.TCPPortNum))
				AssignUserTcpPort(CurrentUser);
		}

		/// <summary>
		/// On a terminal server each user gets their own port. For example, if DefaultPort were
		/// 9000, user 7 would get 9007. Otherwise every user shares the default.
		/// </summary>
		private static void AssignUserTcpPort(UserProfile user)
		{
			int defaultPort = Utils.SettingsHelper.Instance.DefaultPort;

			// assign a port number based on User ID
			user.CurrentUserSettings.TCPPortNum = (user.LocalSettings.CurrentLocalSettings.TerminalServer
				? user.UserID + defaultPort
				: defaultPort).ToString();
		}

		public void LoadPackages()
		{
			if (CurrentUser == null) return;

			string licensePathUsed = string.Empty;
			List<string> messages = new List<string>();
			List<LicenseDetails> licenses = License.CheckForCurrentMiraTixLicense(
				CurrentUser.LocalSettings.LicenseDefinitions,
				ref licensePathUsed, ref messages);

			// Replaces the user's licence list with whatever the check returns.
			CurrentUser.MiraTixRegos = licenses;
		}

		/// <summary>
		/// "/u" and "/i" match case-insensitively and take the next argument, skipping it via ++i.
		/// A trailing "/u" or "/i" with no value is ignored. Unknown arguments are ignored.
		/// </summary>
		private static void processCommandLineArgs(IList<string> args)
		{
			if (args == null)
				return;

			for (int i = 0; i < args.Count; i++)
			{
				// Admin reload command line: ignored.
				if (args[i] == "5984atg324ic9e6sp2mk8qa9c0jhfidisl")
				{
					continue;
				}
				if (args[i].Equals("/u", StringComparison.CurrentCultureIgnoreCase))
				{
					try
					{
						if (i + 1 < args.Count)
							Program.UserToLoad = Convert.ToInt32(args[++i]);
					}
					catch
					{
						// A non-numeric user id becomes -1, which later starts the launcher.
						Program.UserToLoad = -1;
					}
				}
				else if (args[i].Equals("/i", StringComparison.CurrentCultureIgnoreCase))
				{
					if (i + 1 < args.Count)
						Program.PendingInspections = args[++i];
				}
			}
		}
	}
}
