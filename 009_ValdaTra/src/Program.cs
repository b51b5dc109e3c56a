/*
 * Launches one of several companion programs chosen by command-line keywords, or shows the main
 * form when no keyword is given. Arguments are scanned into an executable name and an import path.
 * With "MiraTix" and an ElbeNor.exe beside this program, a splash form picks the Lite or Manager
 * edition and supplies a user index. The index and the import path are then appended to the
 * started process's arguments. The launcher exits after starting the process.
 */
using MiraTix.Common;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace ValdaTra
{
    static class Program
    {
        public const string UNLOCK_CODE = "UNLOCK_CODE_PLACEHOLDER";
        public const string UPDATE_RUNNING_FLAG = "AutoUpdateRunning.run";
        public const string MIRATIX_EXE_NAME = "\"MiraTixion Manager\"";
        public const string ELBENOR_EXE_NAME = "\"ElbeNor\"";
        public const string ZALDEREN_SMART_UPDATER_EXE_NAME = "\"DaldaNor\"";

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Both culture and UI culture are set to en-au before any form is created, so
            // formatting and resource lookup match on every machine whatever its system locale.
            var ci = new System.Globalization.CultureInfo("en-au");
            System.Threading.Thread.CurrentThread.CurrentCulture = ci;
            System.Threading.Thread.CurrentThread.CurrentUICulture = ci;

            string exeName = string.Empty;
            string importPath = string.Empty;
            // Arguments are scanned once; a later "MiraTix" or "AutoUpdate" overrides an
            // earlier one, and the last argument is taken as the import path unless "/i" already
            // set it.
            for (int i = 0; i < args.Length; i++)
            {
                // The first argument is never treated as the import path, so a single argument
                // such as "MiraTix" is only read as an edition keyword.
                if (i > 0 && i == args.Length - 1 && importPath == string.Empty)
                {
                    importPath = args[i];
                }
                switch (args[i])
                {
                    case "MiraTix":
                        exeName = MIRATIX_EXE_NAME;
                        break;
                    case "AutoUpdate":
                        exeName = ZALDEREN_SMART_UPDATER_EXE_NAME;
                        break;
                    case "/i":
                        if (i + 1 < args.Length)
                        {
                            // The ++i consumes the value, so it is not then tested as a keyword. A
                            // trailing "/i" with nothing after it leaves importPath unchanged.
                            importPath = args[++i];
                        }
                        break;
                    default:
                        break;
                }
            }

            // No recognised keyword, including no arguments at all, runs the interactive main form
            // instead of launching anything.
            if (exeName == string.Empty)
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new frmMain());
                Application.Exit();
                return;
            }

            // UNLOCK_CODE is always the first argument. The splash branch appends to it rather
            // than replacing it.
            var zalderenProcess = new Process() { StartInfo = { Arguments = UNLOCK_CODE } };
            // The edition choice is offered only for the "MiraTix" keyword and only when
            // ElbeNor.exe is in the startup folder. Otherwise exeName is launched as parsed.
            if (File.Exists(Path.Combine(Application.StartupPath, "ElbeNor.exe")) && exeName == MIRATIX_EXE_NAME)
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                frmSplash splash = new frmSplash();
                Application.Run(splash);

                switch (splash.Result)
                {
                    case frmSplash.SplashResult.Lite:
                        exeName = ELBENOR_EXE_NAME;
                        break;
                    case frmSplash.SplashResult.Manager:
                        exeName = MIRATIX_EXE_NAME;
                        break;
                    case frmSplash.SplashResult.None:
                    default:
                        Application.Exit();
                        return;
                }
                zalderenProcess.StartInfo.UseShellExecute = false;
                // Example: with UserIndex 2 and importPath C:\a.csv the arguments become
                // UNLOCK_CODE followed by  /u 2 /i "C:\a.csv". An empty import path still yields
                // /i "".
                zalderenProcess.StartInfo.Arguments += String.Format(" /u {0} /i \"{1}\"", splash.UserIndex, importPath);
             
            }
            // The name constants carry literal quote characters, which go into FileName as
            // written.
            zalderenProcess.StartInfo.FileName = exeName;
            zalderenProcess.Start();
            Application.Exit();
        }
    }
}
