/*
 * Runs the startup splash and login sequence. On load it closes early if a MiraTix window is
 * already open, if the external forms program is missing or older than the minimum version, or if
 * settings fail to load; otherwise it may show the license terms, moves the admin data folder, and
 * starts a timer. The timer tick prepares the permissions store, then either logs the Windows user
 * in directly or shows the login panel. After login, LoginDone loads the registrations, picks the
 * current one and loops through showRegistrationPrompt until the user continues, cancels or
 * aborts. The outcome is left in Result and UserIndex, and then the form closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;
using System.Drawing;
using ElneVo;
using MiraTix.Common;
using MiraTix.Manager;
using ZenriTo;
using TorvoVan;
using System.IO;
using SolreRio;
using System.Runtime.InteropServices;
using Microsoft.VisualBasic.FileIO;

namespace ValdaTra
{
    public partial class frmSplash : Form
    {
        /// <summary>
        /// The same key is used to add the busy item and to update it later, so
        /// HandleCopyFilesProgress can find the item by this text.
        /// </summary>
        private const String BUSY_FORM_COPYING_STRING = "Copying Files....";

        /// <summary>
        /// Return codes of showRegistrationPrompt. LoginDone keeps looping while it gets
        /// PROMPT_RELOAD; the two negative values let a single "&lt;= PROMPT_CANCEL" test catch
        /// both cancel and abort.
        /// </summary>
        private const int PROMPT_CONTINUE = 0;
        private const int PROMPT_RELOAD = 1;
        private const int PROMPT_CANCEL = -1;
        private const int PROMPT_ABORT = -2;

        /// <summary>
        /// Compared against only the first three dot-separated parts of the installed version.
        /// </summary>
        static readonly VersionNumber ADLFORMS_MIN_VER = new VersionNumber(8, 8, 9);
        /// <summary>
        /// Filled by loadRegistrations and left null when that load fails, which LoginDone checks
        /// for.
        /// </summary>
        List<LicenseDetails> _ZenriTos;

        private SettingsManager m_SettingsManager;
        private PermissionsManager m_PermissionManager;
        private UserProfile m_CurrentUser;
        private frmBusy m_BusyForm;
        private FileFunctions m_FileFunctions;
        /// <summary>
        /// Passed by ref to License.CheckForCurrentMiraTixLicense, together with m_FormFilesPaths,
        /// and filled by that call.
        /// </summary>
        private string m_DefaultZALDERENFormsFolder;
        private List<string> m_FormFilesPaths;
        /// <summary>
        /// Lets proc_Exited restore the window on the UI thread through Invoke.
        /// </summary>
        private readonly MaximizeForm m_MaximizeForm;
        private readonly string m_ZALDERENFormsVersion;
        /// <summary>
        /// Set before the external process starts and cleared when starting it fails or when it
        /// exits; the wait loop in showRegistrationPrompt polls this flag.
        /// </summary>
        private bool _ZALDERENFormsIsRunning;
        /// <summary>
        /// Set when the timer tick had to auto-create the Windows user. The next DoLogin then
        /// copies the chosen account's groups and settings onto that Windows user.
        /// </summary>
        private bool copySelectedUserToEnvironmentUser;
        private Point _dragStart;
        private bool _isdragging;
        /// <summary>
        /// Registration file chosen for editing in the prompt. After a reload, SetLastRego prefers
        /// it over the saved last registration.
        /// </summary>
        private string _currentRegoFileInUse = string.Empty;

        /// <summary>
        /// None is the default. Manager or Lite is set when an open window with that title is
        /// found, and Lite is also set after a successful login.
        /// </summary>
        public enum SplashResult
        {
            None = 0,
            Manager,
            Lite
        }

        private delegate void MaximizeForm();

        /// <summary>
        /// Looks up a top-level window by its title and returns IntPtr.Zero when no window matches.
        /// </summary>
        [DllImport("User32", EntryPoint = "FindWindow")]
        public static extern IntPtr FindWindow(String pClassName, String pWindowName);

        public SplashResult Result
        {
            get;
            set;
        }

        public int UserIndex {get;set;}

        public frmSplash()
        {
            m_BusyForm = null;
            m_MaximizeForm = new MaximizeForm(ThisMaximizeForm);
            // Read before the form is built because the load-time checks and the terms dialog use
            // it.
            m_ZALDERENFormsVersion = GetZALDERENFormsVersion();
            InitializeComponent();
        }

        /// <summary>
        /// Refresh repaints the label at once, so the new text shows even while the UI thread stays
        /// busy.
        /// </summary>
        public String LoadingText
        {
            set
            {
                lblLoading.Text = value;
                this.Refresh();
            }
        }

        /// <summary>
        /// The form stays hidden until every check passes. Any failure closes it before tmrWait is
        /// enabled, so the login flow in tmrWait_Tick never starts.
        /// </summary>
        private void frmSplash_Load(object sender, EventArgs e)
        {
            tmrWait.Enabled = false;

            this.Visible = false;
            this.Text = "frmSplash";

            pnlLicense.Visible = false;
            pnlLogin.Visible = false;
            pbClose.Visible = false;

            // IsInstanceRunning has already set Result to the kind of window it found.
            if (IsInstanceRunning())
            {
                Close();
                return;
            }

            if (!IsZALDERENFormsInstalled())
            {
                Close();
                return;
            }

            if (!IsZALDERENFormsMinimumVersion())
            {
                Close();
                return;
            }

            showLicenseAgreement();

            try
            {
                m_DefaultZALDERENFormsFolder = string.Empty;
                m_FormFilesPaths = new List<string>();


                // Sets the directories before moveFilesToCommonData reads Paths.SharedDirectory.
                Paths.SetDirectories("MiteNor", "MiraTix");

                moveFilesToCommonData();

                m_FileFunctions = new FileFunctions(Environment.MachineName, Environment.UserName);

                m_SettingsManager = new SettingsManager(Application.StartupPath, m_FileFunctions);

                // Appends the settings version number to the label's existing text.
                lblVersion.Text += m_SettingsManager.GetVersionNo();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Settings File Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Close();
                return;
            }

            this.Visible = true;
            this.Refresh();
            tmrWait.Enabled = true;
        }

        private bool IsZALDERENFormsMinimumVersion()
        {
            var sNumbers = m_ZALDERENFormsVersion.Split('.');
            String sNumber = string.Format("{0}.{1}.{2}", sNumbers[0], sNumbers[1], sNumbers[2]);
            VersionNumber versionNumber = new VersionNumber(sNumber);

            if (versionNumber.CompareTo(ADLFORMS_MIN_VER) >= 0)
                return true;

            MessageBox.Show(string.Format("The minimum version of ZALDERENForms required to use MiraTix is version {0}\n" +
                            "Your installed version of ZALDERENForms is version {1}\n\n" +
                            "Please update the ZALDERENForms program.\n\nIf you need assistance with this issue please contact ZALDEREN Software support.", ADLFORMS_MIN_VER.ToString(), m_ZALDERENFormsVersion), "ZALDERENForm Out of Date", MessageBoxButtons.OK);
            return false;
        }

        private bool IsInstanceRunning()
        {
            this.Text = string.Empty;
            this.Refresh();

            // Manager is checked first, so if both windows are open, Result becomes Manager.
            if (FindWindow(null, "MiraTix Manager") != IntPtr.Zero)
            {
                Result = SplashResult.Manager;
                return true;
            }

            if (FindWindow(null, "MiraTix Lite") != IntPtr.Zero)
            {
                Result = SplashResult.Lite;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Passes only when the registry flag is set and a version string was read. Otherwise it
        /// offers the installer and returns false whatever the answer.
        /// </summary>
        private bool IsZALDERENFormsInstalled()
        {
            bool isZALDERENFormsInstalled = RegistrySettings.ZALDERENFormsInstalled;
            if (isZALDERENFormsInstalled && m_ZALDERENFormsVersion.Length > 0)
                return true;

            DialogResult dlgResult = MessageBox.Show("ZALDERENForms has not been detected on your system. ZALDERENForms must be installed for MiraTix to work.\n\nWould you like to install ZALDERENForms now?",
                "ZALDERENForms Not Detected", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);

            // The installer link is opened through the shell, and the splash still closes
            // afterwards.
            if (dlgResult == DialogResult.Yes)
                Process.Start("http://www.vendor.example/downloads/webinstaller/forms/web_setup.exe");

            return false;
        }

        /// <summary>
        /// On any exception it logs the error, shows it, leaves _ZenriTos null and calls shutdown,
        /// which exits the application.
        /// </summary>
        private void loadRegistrations()
        {
            try
            {
                _ZenriTos = License.CheckForCurrentMiraTixLicense(m_SettingsManager.LicenseDefinitions,
                                                        ref m_DefaultZALDERENFormsFolder, ref m_FormFilesPaths);
            }
            catch (Exception ex)
            {
                DebugLogger.Logger.Append(ex);
                _ZenriTos = null;
                MessageBox.Show(string.Format("Could not load the registration files from ZALDERENForms the error was: \n\n{0}", ex.ToString()), "Could Not Load Registration", MessageBoxButtons.OK, MessageBoxIcon.Error);
                shutdown();
                return;
            }

        }

        /// <summary>
        /// Returns the index of the first registration with IsValidLicense, or -1 if there is none.
        /// For example, [invalid, valid, valid] gives 1. Registrations are loaded first when none
        /// are held yet or when reloadRegos is set.
        /// </summary>
        private int firstValidLicense(bool reloadRegos)
        {
            if(_ZenriTos==null || reloadRegos)
            {
                loadRegistrations();
            }

            bool isValidLicense = false;
            int index = 0;
            foreach (LicenseDetails regDetails in _ZenriTos)
            {
                if (regDetails.IsValidLicense)
                {
                    isValidLicense = true;
                    break;
                }
                index++;
            }

            if (!isValidLicense)
                index = -1;

            return index;
        }//firstValidLicense

        /// <summary>
        /// Runs the login flow once after the form has been shown; the timer is disabled straight
        /// away so the tick does not repeat.
        /// </summary>
        private void tmrWait_Tick(object sender, EventArgs e)
        {
            bool firstRun;
            try
            {
                // If reading the registry fails, the run is treated as a first run.
                firstRun = RegistrySettings.firstRun;
            }
            catch
            {
                firstRun = true;
            }

            tmrWait.Enabled = false;

            // A first run with no admin path goes through RequestAdminDir, which sets up the store
            // and performs the login itself.
            if (firstRun && PermissionUtils.GetAdminPath(Application.StartupPath) == string.Empty)
            {
                RequestAdminDir();
                return;
            }

            LoadPermissionManager();

            // Null here means LoadPermissionManager hit a file-open timeout and has already closed
            // the form.
            if (m_PermissionManager == null)
                return;

            // A newly created permission store also goes through setup instead of a login.
            if (m_PermissionManager.FirstInstantiation)
            {
                RequestAdminDir();
                return;
            }

            string envUserName = Environment.UserName;

            if (createUserIfNotFound(envUserName))
            {
                //calling the login when no user in the manager but user/windows username are the same
                //will log in as that empty user. To avoid this we first check if there are users and only log in if so.
                copySelectedUserToEnvironmentUser = true;
                ShowLogin();
                return;
            }

            // The Windows user already existed, so DoLogin runs while pnlLogin is still hidden,
            // and that skips the password check.
            DoLogin(envUserName);
        }//tmrWait_Tick


        /// <summary>
        /// If the input userName parameter identifies a user that doesn't exist then that user is 
        /// added to the admin group while no real user exists, and to the user group after that
        /// </summary>
        /// <param name="userName"></param>
        /// <returns>true if the user was not found and has been created</returns>
        private bool createUserIfNotFound(string userName)
        {
            if (m_PermissionManager.FindUser(userName) != -1)
                return false;//found selected username

            //This has the effect of not causing an error when first running the manager. i.e., when the Users container is empty.
            string group = m_PermissionManager.GetAllUsers().Any(u => !u.IsAutoCreated) ? PermissionUtils.USER_GROUP : PermissionUtils.ADMIN_GROUP;
            m_PermissionManager.AddUser(userName, "", new List<string> { group }, new List<Permission>(), true);

            return true;
        }//createUserIfNotFound

        private void btnLogin_Click(object sender, EventArgs e)
        {
            // Uses whatever name is shown in the combo box, whether typed or selected.
            DoLogin(cboUser.Text);
        }

        /// <summary>
        /// Initiates the login process
        /// </summary>
        /// <param name="userName"></param>
        private void DoLogin(string userName = "")
        {
            // The Enter-key handlers pass no name, so the combo box text is used.
            if (string.IsNullOrWhiteSpace(userName))
                userName = cboUser.Text;

            int nUserId = m_PermissionManager.FindUser(userName);
            if (nUserId == -1)
            {
                MessageBox.Show("The user name entered was not found.", "Login");
                return;
            }
            User loginUser = m_PermissionManager.GetUser(nUserId);

            // The password is checked only while the login panel is visible and the name differs
            // from the Windows user (ignoring case). A null stored password is compared as empty.
            if (pnlLogin.Visible && !userName.Equals(Environment.UserName, StringComparison.CurrentCultureIgnoreCase) && (loginUser.Password ?? string.Empty) != txtPassword.Text)
            {
                MessageBox.Show("The password entered is incorrect.", "Login");
                return;
            }

            if (copySelectedUserToEnvironmentUser)
            {
                //if this condition is true, the selected user is linked to the environment user
                //and the environment user becomes the one that is logged in
                nUserId = m_PermissionManager.FindUser(Environment.UserName);
                User CurrentUser = m_PermissionManager.GetUser(nUserId);
                CurrentUser.ZALDERENSyncAlias = loginUser.Username;
                CurrentUser.GroupAssociations = new List<string>(loginUser.GroupAssociations);
                m_PermissionManager.SaveUsers();

                //which means we need to copy any settings that were in the selected user account
                Microsoft.VisualBasic.FileIO.FileSystem.CopyDirectory(loginUser.UserSettingsPath, CurrentUser.UserSettingsPath, UIOption.OnlyErrorDialogs, UICancelOption.DoNothing);
                // From here on, the login continues as the Windows user.
                loginUser = CurrentUser;
                copySelectedUserToEnvironmentUser = false;
            }

            // Hands off to the User overload, which performs the actual logon.
            DoLogin(loginUser);
            return;
        }//DoLogin

        /// <summary>
        /// Performs the logon using the input User
        /// </summary>
        /// <param name="user">The user to logon</param>
        void DoLogin(User user)
        {
            try
            {
                // LoginUser replaces the user object through its out parameter.
                m_PermissionManager.LoginUser(user.Username, user.Password, out user);

                // This profile is the object that LoginDone and SetLastRego read and update
                // through m_CurrentUser.
                m_CurrentUser = UserProfile.SetSingletonInstance(user, Application.StartupPath, Environment.MachineName);

                pnlLogin.Visible = false;
                pbClose.Visible = false;
                pnlLicense.Visible = true;

                LoginDone();

            }
            catch (UnauthorizedAccessException)
            {
                // Access denied is treated as unfinished setup: an elevated copy of the program is
                // started and this one closes.
                MessageBox.Show("MiraTix will restart to finish the setup process", "Setup Incomplete");
                restartAsAdmin();
                Close();
            }
            catch (Exception ex)
            {
                DebugLogger.Logger.Append(ex);
                // Logs the user off so a half-finished login record is not left behind before the
                // application exits.
                if (user != null)
                {
                    m_PermissionManager.LogoffUser(user.UserID);
                }
                MessageBox.Show("An error occurred while attempting to login.\nError Message:\n" + ex.Message);
                shutdown();
            }
        }


        /// <summary>
        /// Starts the same executable with the "runas" verb, which asks Windows for elevation. Any
        /// start failure, such as the user declining the prompt, is ignored.
        /// </summary>
        private void restartAsAdmin()
        {
            Process cmd = new Process();
            cmd.StartInfo.FileName = Application.ExecutablePath;
            cmd.StartInfo.Arguments = "MiraTix";
            cmd.StartInfo.Verb = "runas";
            try
            {
                cmd.Start();
            }
            catch
            {
            }
        }//restartAsAdmin()

        private void pbClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void txtUsername_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)Keys.Return)
                DoLogin();
        }

        private void txtPassword_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)Keys.Return)
                DoLogin();
        }

        private void ShowLogin()
        {
            // Deprecated settings are updated before the list of users is read.
            m_SettingsManager.UpdateDepreciatedSettings(m_PermissionManager, Application.StartupPath);

            // When only auto-created users exist, the panel is skipped and the Windows user is
            // logged in. Otherwise the combo box lists every user, auto-created ones included.
            bool realUsersExist = m_PermissionManager.GetAllUsers().Where(u => !u.IsAutoCreated).Any();

            if (!realUsersExist)
            {
                autoLogin();
                return;
            }

            cboUser.Items.Clear();
            foreach (User user in m_PermissionManager.GetAllUsers())
                cboUser.Items.Add(user.Username);

            pnlLicense.Visible = false;
            pnlLogin.Visible = true;
            pbClose.Visible = true;

            txtPassword.Text = string.Empty;

            // The last name used is restored only if it is still in the list; otherwise the box is
            // left blank.
            string lastUserUsed = RegistrySettings.LastUserLogonName;
            cboUser.Text = lastUserUsed;

            if (!cboUser.Items.Contains(lastUserUsed))
                cboUser.Text = string.Empty;
            
            cboUser.Focus();            
        }//ShowLogin()

        /// <summary>
        /// Shows a busy form while SetAdminPath copies files into the shared AdminDictionaries
        /// folder. HandleCopyFilesProgress updates that form only while m_BusyForm is set, and it
        /// is disposed and cleared once copying ends.
        /// </summary>
        private void RequestAdminDir()
        {
            String selectedDir = Path.Combine(Paths.SharedDirectory, "AdminDictionaries");

            m_BusyForm = new frmBusy();

            m_BusyForm.AddLoadingItem(BUSY_FORM_COPYING_STRING, true);
            m_BusyForm.Show();
            m_BusyForm.TopMost = true;
            m_BusyForm.Focus();

            PermissionUtils.SetAdminPath(Application.StartupPath, selectedDir, HandleCopyFilesProgress);

            m_BusyForm.TopMost = false;
            m_BusyForm.Hide();
            this.Focus();
            m_BusyForm.Dispose();
            m_BusyForm = null;

            // Reloads the permissions manager from the newly set admin path.
            LoadPermissionManager();

            if (m_PermissionManager == null)
                return;

            PermissionUtils.SetupMiraTixDefaultPermissions(m_PermissionManager.AvailablePermissions);

            m_PermissionManager.SavePermissions();

            // When there is no Users.xml or no users at all, the Windows user is created in the
            // admin group, the connection type is saved, and that user is logged in directly;
            // otherwise the login panel is shown.
            if (!File.Exists(Path.Combine(selectedDir, "Users.xml")) || !m_PermissionManager.GetAllUsers().Any())
            {
                string envUserName = Environment.UserName;

                m_PermissionManager.AddUser(envUserName, "", new List<string> { "MiraTix Admin Group" }, new List<Permission>(), true);

                m_SettingsManager.CurrentLocalSettings.DeviceConnectionType = DeviceConnectionType.ZALDEREN_MCS;
                m_SettingsManager.Save();

                DoLogin(envUserName);
            }
            else
            {
                ShowLogin();
            }
        }//RequestAdminDir()

        /// <summary>
        /// Sets ActiveSync as the default first. The dialog's choice is saved only on OK; on any
        /// other result the default stays in memory but is not saved here.
        /// </summary>
        private void showConnectionTypeDialog()
        {
            m_SettingsManager.CurrentLocalSettings.DeviceConnectionType = DeviceConnectionType.ActiveSync;

            ConnectionTypeDiag dlgConnection = new ConnectionTypeDiag();
            if (dlgConnection.ShowDialog() != DialogResult.OK)
                return;

            m_SettingsManager.CurrentLocalSettings.DeviceConnectionType = dlgConnection.Result;
            m_SettingsManager.Save();
        }//showConnectionTypeDialog()

        /// <summary>
        /// Needs m_CurrentUser to be set by DoLogin. If there are no registrations yet, the
        /// external program is opened to create them and the splash closes.
        /// </summary>
        private void LoginDone()
        {
            loadRegistrations();
            // Loading failed and shutdown has been called.
            if (_ZenriTos == null)
                return;
            //there are no regos yet, so ZALDERENForms has to be started to create them
            if (_ZenriTos.Count == 0)
            {
                MessageBox.Show("ZALDERENForms needs to be initialised to proceed. Please restart MiraTix");
                OpenZALDERENForms(RegistrySettings.ZALDERENFormsFolder,"");
                Close();
                return;
            }

            // SetLastRego searches MiraTixRegos and reads the user settings, so these are assigned
            // before it runs.
            m_CurrentUser.LocalSettings = m_SettingsManager;
            m_CurrentUser.FileUtils = m_FileFunctions;
            m_CurrentUser.MiraTixRegos = _ZenriTos;
            SetLastRego();

            // Starting at PROMPT_RELOAD makes the loop run at least once. Each reload rereads the
            // registrations and picks the current one again, so the prompt shows fresh data.
            int promptSelection = PROMPT_RELOAD;
            while(promptSelection==PROMPT_RELOAD)
            {
                promptSelection = showRegistrationPrompt(m_CurrentUser.CurrentRego);//select new rego else quit
                if(promptSelection==PROMPT_CANCEL)
                {
                    shutdown();
                    return;
                }

                if (promptSelection==PROMPT_RELOAD)
                {
                    loadRegistrations();
                    m_CurrentUser.MiraTixRegos = _ZenriTos;
                    SetLastRego();
                }
            }

            if(promptSelection <= PROMPT_CANCEL)
            {
                //A user login has already been performed, and if we exit now
                //then this user login record becomes invalid and can't be used
                //hence the User Logoff is performed.  Without this we need
                //to completely restart MiraTix.
                Result = SplashResult.None;
                m_PermissionManager.LogoffUser(m_CurrentUser.UserID);

                if (promptSelection == PROMPT_ABORT)
                    Close();
                else if(promptSelection== PROMPT_CANCEL)
                    ShowLogin();

                return;
            }


            // With no valid licenses, the prompt-from-device-to-PC setting is switched on for this
            // user.
            if (m_CurrentUser.ValidLicenses.Count == 0)
            {
                m_CurrentUser.CurrentUserSettings.MobileDeviceSettings.PromptFromPDAToPC = true;
            }

            // Saves whatever the combo box shows, together with the remember-me state, for the
            // next start.
            RegistrySettings.LastUserLogonName = cboUser.Text;
            RegistrySettings.LastUserRememberMe = chkRememberMe.Checked;

            pnlLogin.Visible = false;
            pnlLogin.Refresh();

            pbClose.Visible = false;
            pbClose.Refresh();

            pnlLicense.Visible = true;
            this.Refresh();

            // Result and UserIndex tell the caller that login succeeded and which user it was.
            Result = SplashResult.Lite;
            UserIndex = m_CurrentUser.UserID;
            Close();
        }//LoginDone

        /// <summary>
        /// Picks the current registration in this order. With no saved last registration it takes
        /// the first valid one, or 0 if none is valid. Otherwise it takes the file chosen in the
        /// prompt, then a case-insensitive ClientNum match against the saved value, and finally 0.
        /// For example, a saved "ab12" matches ClientNum "AB12".
        /// </summary>
        private void SetLastRego()
        {
            if (m_CurrentUser == null)
                return;

            int lastRegoIndexUsed;
            string sLastRegoUsed = m_CurrentUser.CurrentUserSettings.LastRegoUsed;
            if (string.IsNullOrWhiteSpace(sLastRegoUsed))
            {
                int validRegoIndex = firstValidLicense(false);
                m_CurrentUser.ChangeCurrentRego(validRegoIndex==-1?0:validRegoIndex);
                return;
            }

            lastRegoIndexUsed = -1;
            if (!string.IsNullOrWhiteSpace(_currentRegoFileInUse))
            {//if user has selected a new rego, then we get it's index if the one used is different to last rego used
                lastRegoIndexUsed = m_CurrentUser.MiraTixRegos.FindIndex(r => r.RegoFileName.Equals(_currentRegoFileInUse));
                if (lastRegoIndexUsed != -1)
                {
                    m_CurrentUser.ChangeCurrentRego(lastRegoIndexUsed);
                    return;
                }
            }

            string sReg = sLastRegoUsed;
            lastRegoIndexUsed = m_CurrentUser.MiraTixRegos.FindIndex(r => string.Compare(r.ClientNum, sReg, StringComparison.OrdinalIgnoreCase) == 0);
            if (lastRegoIndexUsed == -1)
                lastRegoIndexUsed = 0;

            m_CurrentUser.ChangeCurrentRego(lastRegoIndexUsed);
        }//SetLastRego

        /// <summary>
        /// If no admin path is set, it points to the shared AdminDictionaries folder, with copying
        /// reported through HandleCopyFilesProgress. On a file-open timeout the form closes and
        /// m_PermissionManager is not assigned, which callers test for.
        /// </summary>
        private void LoadPermissionManager()
        {
            try
            {
                string sAdminPath = PermissionUtils.GetAdminPath(Application.StartupPath);
                if (string.IsNullOrWhiteSpace(sAdminPath))
                {
                    sAdminPath = Path.Combine(Paths.SharedDirectory, "AdminDictionaries");
                    
                    PermissionUtils.SetAdminPath(Application.StartupPath, sAdminPath, HandleCopyFilesProgress);
                }
                m_PermissionManager = new SolreRio.PermissionsManager(sAdminPath, Environment.MachineName, Environment.UserName);                
            }
            catch (TorvoVan.OpenFileTimeoutException ex)
            {
                MessageBox.Show(string.Format("Open File Timeout Exception when trying to open file \"{0}\".\n\nException details:\n{1}\n\nPlease try again in a few minutes.", ex.Filename, ex.Message), "Open File Timeout Exception", MessageBoxButtons.OK, MessageBoxIcon.Information);
                Close();
            }
        }//LoadPermissionManager

        /// <summary>
        /// Progress reported when no busy form exists, as in the copy calls from load or
        /// LoadPermissionManager, is ignored.
        /// </summary>
        private void HandleCopyFilesProgress(int pPercentageComplete)
        {
            if (m_BusyForm != null)
                m_BusyForm.UpdateItem(BUSY_FORM_COPYING_STRING, pPercentageComplete);
        }//HandleCopyFilesProgress

        /// <summary>
        /// Called through m_MaximizeForm after the external process exits; it returns the window
        /// from minimized to normal.
        /// </summary>
        void ThisMaximizeForm()
        {
            this.WindowState = FormWindowState.Normal;
        }//ThisMaximizeForm

        /// <summary>
        /// EnableRaisingEvents is needed for Exited to fire and clear _ZALDERENFormsIsRunning. The
        /// splash is minimized while the program runs. If starting fails, the flag is cleared so
        /// the wait loop ends at once.
        /// </summary>
        private void OpenZALDERENForms(String pZALDERENFormsFolder, String strArgs = "")
        {
            _ZALDERENFormsIsRunning = true;
            Process ps = new Process();
            ps.EnableRaisingEvents = true;
            ps.Exited += new EventHandler(proc_Exited);
            ps.StartInfo.FileName = pZALDERENFormsFolder + "\\ZALDERENForms.exe";

            if (strArgs.Length > 0)
                ps.StartInfo.Arguments = strArgs;

            this.WindowState = FormWindowState.Minimized;

            try
            {
                ps.Start();
            }
            catch
            {
                _ZALDERENFormsIsRunning = false;

                return;
            }

        }//OpenZALDERENForms

        /// <summary>
        /// Exited is raised off the UI thread, so the window state is changed through Invoke.
        /// </summary>
        void proc_Exited(object sender, EventArgs e)
        {
            _ZALDERENFormsIsRunning = false;
            Invoke(m_MaximizeForm, null);
        }

        private String GetZALDERENFormsVersion()
        {
            return (RegistrySettings.ZALDERENFormsCurrentVersion);
        }//GetZALDERENFormsVersion()

        private void chkRememberMe_CheckedChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Changing the user clears any typed password and remember-me; when no password has been
        /// typed, nothing changes.
        /// </summary>
        private void cboUser_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (txtPassword.Text.Length == 0)
                return;

            txtPassword.Text = string.Empty;
            chkRememberMe.Checked = false;
        }

        /// <summary>
        /// Grants access on the shared and startup folders, logging any failure, then moves the
        /// admin data to the shared folder. It returns early when an admin path is already set and
        /// is not the startup folder's AdminDictionaries.
        /// </summary>
        private void moveFilesToCommonData()
        {
            //first grant everyone rights on C:\ProgramData\MiteNor\MiraTix
            //this allows the files within this folder to be updated without insufficient read/write permissions
            //moving the data here is done for thi purpose
            string dataPath = Paths.SharedDirectory;
            try
            {
                Paths.SetAllowAccessRuleOnDirectory(dataPath);
                Paths.SetAllowAccessRuleOnDirectory(Application.StartupPath);
            }
            catch (Exception ex)
            {
                ElneVo.DebugLogger.Logger.Append("ValdaTra", ex);
            }

            //above rights have been set on commonappdata/MiraTix (or the shared path)
            //now do checks for the correct location and move files there as needed.
            string adminPath = PermissionUtils.GetAdminPath(Application.StartupPath);

            if (!string.IsNullOrWhiteSpace(adminPath))
            {
                if (!adminPath.Equals(Path.Combine(Application.StartupPath, "AdminDictionaries"), StringComparison.CurrentCultureIgnoreCase)) {
                    return; //file paths already point to the new location
                }
            }

            // Reached when the admin path is empty or still equal to
            // StartupPath\AdminDictionaries; both cases are redirected to the shared folder.
            adminPath = Path.Combine(dataPath, "AdminDictionaries");
            PermissionUtils.SetAdminPath(Application.StartupPath, adminPath, HandleCopyFilesProgress);
            
        }//moveFilesToCommonData

        /// <summary>
        /// Shows the terms when the registry says they were never agreed. If they were, the first
        /// line of LD.txt is read as a date and the second as a version. The terms are required
        /// again if the last agreement is older, or on the same date with a higher file version,
        /// for example 2.1 against an accepted 2.0. A missing or unreadable file shows nothing.
        /// </summary>
        void showLicenseAgreement()
        {
            //read license file from adlforms and check the saved date
            //any zalderen inspect install previous to this date must accept a new license agreement
            bool showLicenceRequirement = !RegistrySettings.ZALDERENFormsLicenseAgree;
            String ZALDERENFormsFolder = RegistrySettings.ZALDERENFormsFolder;

            string licFileName = ZALDERENFormsFolder + "\\LD.txt";

            DateTime licAgreementDate = DateTime.Now;

            if (!showLicenceRequirement)
            {
                if (!File.Exists(licFileName))
                    return;

                try
                {
                    string[] lines = File.ReadAllLines(licFileName);
                    licAgreementDate = Convert.ToDateTime(lines[0]);
                    Version clientLicVer = new Version(lines[1]);

                    DateTime lastLicAgreeDate = RegistrySettings.ZALDERENFormsLicenseAgreeDate;
                    Version currentAgreementAcceptedVer = new Version(RegistrySettings.ZALDERENFormsLicenseAgreeVersion);

                    int licDateCompare = lastLicAgreeDate.CompareTo(licAgreementDate);
                    //we want to determine if the user need to accept and sign the new license agreement (Termsas)
                    //first if the date of last agree is older than the last date in the file we req
                    //else if same date but versions different we req and false if current version is greater (which should never happen)
                    //otherwise don't req
                    if (licDateCompare == -1 || (licDateCompare == 0 && clientLicVer.CompareTo(currentAgreementAcceptedVer) > 0))
                    {
                        showLicenceRequirement = true;
                    }
                }
                catch//the file format is wrong, we can't show the Terms dialog if files are ill formed
                {
                    return;
                }
            }

            if (!showLicenceRequirement)
                return;

            //show Terms form
            MessageBox.Show("Due to changes to the Client License Agreement as of the " + licAgreementDate.ToString("dd/MM/yyyy") + " you will now be asked to reconfirm your compliance with the updated agreement", "ZALDERENForms/MiraTix License Agreement Update", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            frmTerms terms = new frmTerms(RegistrySettings.ZALDERENFormsFolder, m_ZALDERENFormsVersion);
            DialogResult diagResult = terms.ShowDialog();

            // Any result other than Cancel lets startup continue.
            if (diagResult != DialogResult.Cancel)
                return;


            // A cancel that leaves the licence file missing opens the external program and closes
            // the splash.
            if (!terms.IsLicenceFileMissing)//user may have clicked cancel, without doing anything, and then the license file is gooe
                return;

            MessageBox.Show("ZALDERENForms needs to be initialised before proceeding. Please restart MiraTix");
            OpenZALDERENForms(RegistrySettings.ZALDERENFormsFolder);
            Close();
            return;

        }//showLicenseAgreement

        /// <summary>
        /// Returns PROMPT_CONTINUE without a dialog when the registration is valid, has more than
        /// 30 grace days left (31 passes, 30 prompts) and has valid details. Otherwise the option
        /// chosen in the dialog decides the result: 1 edits this file, waits for the program to
        /// exit and returns PROMPT_RELOAD; 2 opens it with "/a" and returns PROMPT_ABORT; 3
        /// continues; any other option aborts.
        /// </summary>
        int showRegistrationPrompt(LicenseDetails rego)
        {
            _currentRegoFileInUse = string.Empty;
            if (rego.IsValidLicense && rego.DaysLeftInGrace > 30 && rego.AreRegoDetailsValid)
                return PROMPT_CONTINUE;

            frmRegPrompt regPrompt = new frmRegPrompt(rego);

            if (regPrompt.ShowDialog() == DialogResult.Cancel)
                return PROMPT_CANCEL;

            bool relaunch = false;
            String parms = string.Empty;
            switch (regPrompt.SelectedOption)
            {
                case 1:
                    _currentRegoFileInUse = rego.RegoFileName;
                    parms = "{{" + rego.RegoFileName + "}}/e";
                    relaunch = true;
                    break;
                case 2:
                    parms = "/a";
                   
                    break;
                case 3:
                    return PROMPT_CONTINUE;//------------------->
                default:
                    return PROMPT_ABORT;
            }

            //we only want to get to this point if the user is registering a new rego
            OpenZALDERENForms(RegistrySettings.ZALDERENFormsFolder, parms);
            if (relaunch)
            {
                // Polls every three seconds. DoEvents pumps messages so the Invoke in proc_Exited
                // can run on the UI thread and the loop can end.
                while (_ZALDERENFormsIsRunning)
                {
                    System.Threading.Thread.Sleep(3000);  //may cause splash to be black when relaunched
                    Application.DoEvents();
                }
                return PROMPT_RELOAD;//------------------->
            }
            
            return PROMPT_ABORT;

        }//showRegistrationPrompt

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            autoLogin();
        }

        private void autoLogin()//logs in as the environment user
        {
            copySelectedUserToEnvironmentUser = false;
            DoLogin(Environment.UserName);
        }//autoLogin

        /// <summary>
        /// Logs off the current user, if one is logged in, before exiting the whole application.
        /// </summary>
        void shutdown()
        {
            if (m_CurrentUser != null)
            {
                m_PermissionManager.LogoffUser(m_CurrentUser.UserID);
            }
            Application.Exit();
        }

        /// <summary>
        /// Moves the form by the distance between the current pointer position and the position
        /// where the button was pressed.
        /// </summary>
        private void frmSplash_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (_isdragging)
            {
                this.Location += new Size(e.Location.X - _dragStart.X, e.Location.Y - _dragStart.Y);
            }
        }//frmSplash_MouseMove()

        private void frmSplash_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                _isdragging = true;
                // Capturing the mouse keeps move and release events coming even when the pointer
                // leaves the form.
                this.Capture = true;
                _dragStart = e.Location; // Capture mouse position
            }
        }//frmSplash_MouseDown()

        private void frmSplash_MouseUp(object sender, MouseEventArgs e)
        {
            if (_isdragging)
            {
                this.Capture = false; // Stop capturing
                _isdragging = false;
            }
        }//frmSplash_MouseUp()
    }//end frmSplash
}
