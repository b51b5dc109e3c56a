/*
 * Runs an auto-updater, either silently or behind a main form, after checking that no other
 * instance and none of the related applications is open. Main creates a hidden marker window and a
 * flag file so that other processes can detect the run. It then turns the switches into local
 * flags and the static restart flag. In silent mode an UpdateManager reports through
 * HandleUpdateProgressMessage. At the Finished stage that handler either hands the flag file, the
 * outstanding list and the restart name to a separate copier process or deletes the flag, and then
 * ends the process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using DalriRen;

namespace DaldaNor
{
    static class Program
    {
        #region Constants
        /// <summary>
        /// Window titles are matched exactly by FindWindow in OtherProcessRunning, so any change to
        /// a title in the other applications must be copied here.
        /// </summary>
        public const string DICTIONARY_EDITOR_ADMIN_WINDOW_TITLE = "MiraTix Dictionary Manager (Administrator)";
        public const string DICTIONARY_EDITOR_CLIENT_WINDOW_TITLE = "MiraTix Dictionary Manager (Client)";
        public const string MIRATIX_MAIN_WINDOW_TITLE = "MiraTix Manager";
        public const string SPLASH_WINDOW_TITLE = "frmSplash";
        /// <summary>
        /// Title of the hidden STATIC window that each running instance creates; other instances
        /// search for it to detect a copy already open.
        /// </summary>
        public const string AUTO_UPDATE_HIDDEN_WINDOW = "ZALDERENSmartAutoUpdateRunning";
        /// <summary>
        /// Created in the startup folder when a run begins. At the end of a run it is either
        /// deleted or handed to the copier with the /d switch.
        /// </summary>
        public const string UPDATE_RUNNING_FLAG = "AutoUpdateRunning.run";

        /// <summary>
        /// The list file and separator are passed unchanged to the manager, the form and the
        /// copier, so all three use the same path and delimiter.
        /// </summary>
        private const string OUTSTANDING_FILE_LIST_FILENAME = "OutstandingUpdateFiles.txt";
        private const string OUTSTANDING_FILE_SEPERATOR = "||";
        /// <summary>
        /// The value holds its own quotes, so it can be appended to the copier's command line as
        /// one quoted token.
        /// </summary>
        private const string MIRATIX_EXE_NAME = "\"ValdaTra\"";

        /// <summary>
        /// Switches are compared exactly and case-sensitively, so "/S" or "/silent" is ignored.
        /// </summary>
        private const string SILENT_RUN_SWITCH = "/s";
        private const string CONTINUE_PREVIOUS_RUN_SWITCH = "/c";
        private const string RESTART_MIRATIX_SWITCH = "/r";

        #endregion

        #region Unlock Code
        public const string UNLOCK_CODE = "<unlock-code>";
        #endregion // Unlock Code

        #region Global Variables
        /// <summary>
        /// Written only by Main before any update starts, and read by HandleUpdateProgressMessage
        /// at the Finished stage.
        /// </summary>
        private static bool m_RestartMiraTix;
        #endregion // Global Variables

        #region External Methods
        [System.Runtime.InteropServices.DllImport("User32")]
        public static extern IntPtr FindWindow(string pClassName, string pWindowName);
        [System.Runtime.InteropServices.DllImport("User32")]
        public static extern IntPtr FindWindowEx(IntPtr pParentHandle, IntPtr pChildAfter, string pClassName, string pWindowName);
        [System.Runtime.InteropServices.DllImport("User32")]
        public static extern int ShowWindow(IntPtr pWindowHandle, int pShowCommand);
        [System.Runtime.InteropServices.DllImport("User32")]
        public static extern void GetClassName(IntPtr pWindowHandle, System.Text.StringBuilder pClassName, int pMaxLength);
        [System.Runtime.InteropServices.DllImport("User32")]
        public static extern void GetWindowText(IntPtr pWindowHandle, System.Text.StringBuilder pClassName, int pMaxLength);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern IntPtr CreateWindowEx(uint dwExStyle,
           string lpClassName,
           string lpWindowName,
           uint dwStyle,
           int x,
           int y,
           int nWidth,
           int nHeight,
           IntPtr hWndParent,
           IntPtr hMenu,
           IntPtr hInstance,
           IntPtr lpParam
        );
        #endregion // External Methods

        /// <summary>
        /// Main method. Runs Auto-Update either in silent or normal mode. In normal mode it will display a
        /// form that will give the user some of the features available in the Auto-Update program. In silent
        /// mode the update manager is run directly without a form.
        /// </summary>
        /// <param name="args">Command line arguments. Details of available switches can be seen in the
        /// constnats for the available switches.</param>
        [STAThread]
        static void Main(string[] args)
        {
            IntPtr myProcessHWND = System.Diagnostics.Process.GetCurrentProcess().Handle;
            // The marker window has no parent and no style. It stays alive as long as this
            // process, which is how later instances see that this one is running.
            IntPtr hidden = CreateWindowEx(0, "STATIC", AUTO_UPDATE_HIDDEN_WINDOW, 0, 0, 0, 0, 0, IntPtr.Zero, IntPtr.Zero, myProcessHWND, IntPtr.Zero);

            bool silentMode = false;
            bool deleteFileList = false;
            m_RestartMiraTix = false;

            // Arguments not starting with "/" and unknown switches are skipped, and repeated
            // switches only set the same flag again.
            foreach (string argument in args)
            {
                if (argument.StartsWith("/"))
                {
                    switch (argument)
                    {
                        case SILENT_RUN_SWITCH:
                            silentMode = true;
                            break;
                        case CONTINUE_PREVIOUS_RUN_SWITCH:
                            // The flag is passed negated: with no /c the manager and form receive
                            // true, and with /c they receive false.
                            deleteFileList = true;
                            break;
                        case RESTART_MIRATIX_SWITCH:
                            m_RestartMiraTix = true;
                            break;
                    }
                }
            }

            // The instance checks run only after this one-second pause, so a window that closes
            // within that second is not reported.
            System.Threading.Thread.Sleep(1000);

            // OtherProcessRunning has already shown its message boxes, so the process just exits
            // with code 0.
            if (OtherProcessRunning(hidden))
            {
                Environment.Exit(0);
            }

            // Create the flag to tell others that the auto-update process is running
            if (!File.Exists(Application.StartupPath + @"\" + UPDATE_RUNNING_FLAG))
                File.Create(Application.StartupPath + @"\" + UPDATE_RUNNING_FLAG).Close();

            if (silentMode)
            {
                // In silent mode there is no message loop. Main returns after Start, and the
                // process exits through HandleUpdateProgressMessage when the Finished stage is
                // reported.
                UpdateManager manager = new UpdateManager(
                    new AutoUpdate.HandleUpdateProgressMessage(HandleUpdateProgressMessage),
                    Application.StartupPath + @"\" + OUTSTANDING_FILE_LIST_FILENAME,
                    OUTSTANDING_FILE_SEPERATOR,
                    !deleteFileList,
                    Application.StartupPath);
                // Subscribing before Start means errors raised during the run reach the warning
                // box.
                manager.ErrorThrown += new UpdateManager.ErrorThrowEventHandler(umManager_ErrorThrown);
                manager.Start();
            }
            else
            {
                // Stays empty when /r was not given, and the form receives it as is.
                string restartMiraTixExeName = String.Empty;
                if (m_RestartMiraTix)
                    restartMiraTixExeName = MIRATIX_EXE_NAME;

                // Both settings are made before the form is constructed, as WinForms requires for
                // SetCompatibleTextRenderingDefault.
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new frmMain(
                    restartMiraTixExeName,
                    Application.StartupPath + @"\" + OUTSTANDING_FILE_LIST_FILENAME,
                    OUTSTANDING_FILE_SEPERATOR,
                    !deleteFileList));
            }
        }

        /// <summary>
        /// Shows a warning but does not end the process; only the Finished stage exits.
        /// </summary>
        private static void umManager_ErrorThrown(object sender, ErrorThrownArgs e)
        {
            MessageBox.Show(e.ErrorMessage, "Error thrown performing Auto-Update", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Handles progress messages from the auto-update framework
        /// </summary>
        internal static void HandleUpdateProgressMessage(AutoUpdate.MessageType pMessageType, AutoUpdate.UpdateProcessStage pProcessStage, string pMessage, int pPercentageComplete)
        {
            // An Error message only shows a box, so the run goes on until a Finished progress
            // message arrives.
            switch (pMessageType)
            {
                case AutoUpdate.MessageType.Error:
                    MessageBox.Show("Error thrown running MiraTix Auto-Update\n\n" + pMessage, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                // Only the Finished stage ends the run. Other message types and stages fall
                // through without action.
                case AutoUpdate.MessageType.Progress:
                    if (pProcessStage == AutoUpdate.UpdateProcessStage.Finished)
                    {
                        // Write updated files when system exits
                        bool updateFilesPresent = File.Exists(Application.StartupPath + @"\" + OUTSTANDING_FILE_LIST_FILENAME);
                        // The copier is needed if either an outstanding list exists or a restart
                        // was requested; with neither, only the flag file is removed.
                        if (updateFilesPresent || m_RestartMiraTix)
                        {
                            System.Threading.Thread.Sleep(2000);

                            // Hand the outstanding files and the restart over to the silent file copier
                            Process procFileCopier = new Process();
                            procFileCopier.StartInfo.FileName = "ZALDERENSilentFileCopier";
                            // Each path is wrapped in quotes so that a startup folder containing
                            // spaces stays one argument.
                            procFileCopier.StartInfo.Arguments = "/d \"" + Application.StartupPath + @"\" + UPDATE_RUNNING_FLAG + "\"";

                            if (updateFilesPresent)
                            {
                                // Example arguments: /d "<StartupPath>\AutoUpdateRunning.run" /c
                                // "<StartupPath>\OutstandingUpdateFiles.txt" || /r "ValdaTra"
                                // MiraTix. The list is named where it was written, whatever the
                                // working folder. The separator is passed as a separate token.
                                procFileCopier.StartInfo.Arguments += " /c \"" + Application.StartupPath + @"\" + OUTSTANDING_FILE_LIST_FILENAME + "\" " + OUTSTANDING_FILE_SEPERATOR;
                            }
                            
                            if (m_RestartMiraTix)
                            {
                                // MIRATIX_EXE_NAME already carries its own quotes.
                                // "MiraTix" is passed after it as a further argument.
                                procFileCopier.StartInfo.Arguments += " /r " + MIRATIX_EXE_NAME + " " + "MiraTix";
                            }

                            // Start does not wait for the copier, so the copier keeps running
                            // after this process exits below.
                            procFileCopier.Start();
                        }
                        else
                        {
                            // No update files and no restart required, just remove running flag
                            if (File.Exists(Application.StartupPath + @"\" + UPDATE_RUNNING_FLAG))
                                File.Delete(Application.StartupPath + @"\" + UPDATE_RUNNING_FLAG);
                        }

                        // Reached on both branches, so every Finished progress message ends the
                        // process with code 0.
                        Environment.Exit(0);
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns true if the marker window of another instance, the splash screen, the main
        /// window or either dictionary editor window is found. A message box is shown and the
        /// window brought up for each one found.
        /// </summary>
        private static bool OtherProcessRunning(IntPtr pThis)
        {
            IntPtr hwnd = IntPtr.Zero;
            bool err = false;

            hwnd = FindWindow(null, AUTO_UPDATE_HIDDEN_WINDOW);
            // FindWindow also finds this process's own marker window, which stands above an older
            // instance's: the search then goes on below it. A match only counts when it is
            // another instance's handle.
            if (hwnd == pThis)
                hwnd = FindWindowEx(IntPtr.Zero, pThis, null, AUTO_UPDATE_HIDDEN_WINDOW);
            // If the search below this process's own window found nothing, hwnd is zero and no
            // other instance is reported.
            if (hwnd != IntPtr.Zero && hwnd != pThis)
            {
                MessageBox.Show("There is already a copy of the Auto-Updater open. You may not have more than 1 copy of the Auto-Updater open at a time.", "MiraTix Auto-Updater Already Open", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                // A show command of 1 (SW_SHOWNORMAL) restores and shows the window that was
                // found.
                ShowWindow(hwnd, 1);
                err = true;
            }
            
            // Checks do not stop at the first match, so the user can see several boxes in one
            // call, and err stays true once any check matches.
            hwnd = FindWindow(null, SPLASH_WINDOW_TITLE);
            if (hwnd != IntPtr.Zero)
            {
                MessageBox.Show("There is a copy of MiraTix open. You may not have both MiraTix AND the Auto-Updater open at the same time.", "MiraTix Already Open", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                ShowWindow(hwnd, 1);
                err = true;
            }

            hwnd = FindWindow(null, MIRATIX_MAIN_WINDOW_TITLE);
            if (hwnd != IntPtr.Zero)
            {
                MessageBox.Show("There is a copy of MiraTix open. You may not have both MiraTix AND the Auto-Updater open at the same time.", "MiraTix Already Open", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                ShowWindow(hwnd, 1);
                err = true;
            }

            hwnd = FindWindow(null, DICTIONARY_EDITOR_CLIENT_WINDOW_TITLE);
            if (hwnd != IntPtr.Zero)
            {
                MessageBox.Show("There is a copy of the MiraTix Dictionary Editor open. You may not have both the Dictionary Editor AND the Auto-Updater open at the same time.", "Dictionary Editor Already Open", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                ShowWindow(hwnd, 1);
                err = true;
            }
            
            hwnd = FindWindow(null, DICTIONARY_EDITOR_ADMIN_WINDOW_TITLE);
            if (hwnd != IntPtr.Zero)
            {
                MessageBox.Show("There is a copy of the MiraTix Dictionary Editor open. You may not have both the Dictionary Editor AND the Auto-Updater open at the same time.", "Dictionary Editor Already Open", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                ShowWindow(hwnd, 1);
                err = true;
            }

            return err;
        }        
    }
    #region ErrorThrownArgs Class
    /// <summary>
    /// Event data for the manager's ErrorThrown event. It only holds the message text, which
    /// umManager_ErrorThrown displays.
    /// </summary>
    public class ErrorThrownArgs : EventArgs
    {
        private string m_ErrorMessage;

        public ErrorThrownArgs(string pErrorMessage)
        {
            m_ErrorMessage = pErrorMessage;
        }

        public string ErrorMessage
        {
            get { return m_ErrorMessage; }
            set { m_ErrorMessage = value; }
        }
    }
    #endregion // ErrorThrownArgs Class
}
