/*
 * Runs the launcher's pieces. It checks the registry settings that find an installed forms program
 * after a stub installer runs, and the keywords that start companion programs with an unlock code
 * through shell scripts put on PATH. It also covers how new Windows users are given a group and
 * the minimum forms version check. Private members of frmSplash and the internal RegistrySettings
 * type are reached by reflection, so their names are part of what these tests rely on. Run starts
 * any assembly under mono and is shared with the installer tests.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MiraTix.Tests.ZenriTo;
using ValdaTra;
using Xunit;

namespace MiraTix.Tests.Launcher
{
    public class LauncherTests
    {
        /// <summary>
        /// Four levels above the build output (bin, Debug, net48 and the project folder) is the
        /// folder holding the test projects and their stubs.
        /// </summary>
        internal static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));

        private static object Setting(string name)
        {
            // Reads a public static property of the internal RegistrySettings type by name, so
            // each call sees the registry as it is at that moment.
            return typeof(frmSplash).Assembly.GetType("ValdaTra.RegistrySettings").GetProperty(name, BindingFlags.Public | BindingFlags.Static).GetValue(null);
        }

        /// <summary>Runs a program under Mono and waits for it.</summary>
        internal static void Run(string exe, string arguments, string path = null, string folder = null)
        {
            // The exe is quoted so paths with spaces survive; an empty working directory keeps the
            // current one.
            var start = new ProcessStartInfo("mono", $"\"{exe}\" {arguments}") { UseShellExecute = false, WorkingDirectory = folder ?? "" };
            // The given folder is put before the inherited PATH with the Unix ':' separator, so
            // its programs win over any of the same name.
            if (path != null) start.EnvironmentVariables["PATH"] = path + ":" + start.EnvironmentVariables["PATH"];
            // The process must exit within 60 seconds, or the assertion fails.
            using (var process = Process.Start(start))
                Assert.True(process.WaitForExit(60000));
        }

        [Fact]
        public void RegistrySettingsFindTheInstalledFormsProgram()
        {
            using (var install = new FormsInstall())
            {
                // The stub installer records its install and data folders, version and installed
                // flag in the registry, and writes LD.txt into the install folder.
                Run(Path.Combine(Root, "stubs", "ZALDERENForms", "bin", "Debug", "net48", "ZALDERENForms.exe"), $"/install \"{install.Install.Path}\"");
                Assert.Equal(install.Install.Path, Setting("ZALDERENFormsFolder"));
                Assert.Equal(install.DataFolder, Setting("ZALDERENFormsDataFolder"));
                Assert.Equal("9.0.0", Setting("ZALDERENFormsCurrentVersion"));
                Assert.Equal(true, Setting("ZALDERENFormsInstalled"));
                Assert.True(File.Exists(Path.Combine(install.Install.Path, "LD.txt")));

                // Once the "Install Folder" value is deleted, both folder settings read as empty
                // strings.
                Microsoft.Win32.Registry.LocalMachine.CreateSubKey(FormsInstall.Key).DeleteValue("Install Folder");
                Assert.Equal(string.Empty, Setting("ZALDERENFormsFolder"));
                Assert.Equal(string.Empty, Setting("ZALDERENFormsDataFolder"));
            }
        }

        [Fact]
        public void KeywordsStartTheirProgramWithTheUnlockCode()
        {
            using (var copy = new TempFolder())
            using (var bin = new TempFolder())
            {
                string launcher = Path.Combine(Root, "009_ValdaTra", "bin", "Debug", "net48");
                // Every launcher output file except ElbeNor.exe is copied into a separate folder.
                foreach (string file in Directory.GetFiles(launcher).Where(f => !f.EndsWith("ElbeNor.exe")))
                    File.Copy(file, Path.Combine(copy.Path, Path.GetFileName(file)));
                string log = bin.File("started.log");
                // Through shell execute Mono looks for ""X"" on PATH and splits a name at a space.
                foreach (string name in new[] { "\"\"DaldaNor\"\"", "\"\"MiraTixion" })
                {
                    // Each script appends its own name and its arguments to one log, so the log
                    // shows which program was started and with what.
                    File.WriteAllText(bin.File(name), $"#!/bin/sh\necho '{name}' \"$@\" >> '{log}'\n");
                    Process.Start("/bin/chmod", $"+x '{bin.File(name)}'").WaitForExit();
                }
                Run(Path.Combine(copy.Path, "ValdaTra.exe"), "AutoUpdate", bin.Path);
                Run(Path.Combine(copy.Path, "ValdaTra.exe"), "MiraTix", bin.Path);
                // Both runs are waited for until the log holds exactly two lines.
                Assert.True(LoopbackServer.WaitFor(() => File.Exists(log) && File.ReadAllLines(log).Length == 2));
                // AutoUpdate starts DaldaNor with the code. MiraTix starts a name split at its
                // space, so the second word, Manager, arrives as the first argument ahead of the
                // code.
                Assert.Equal(new[] { "\"\"DaldaNor\"\" UNLOCK_CODE_PLACEHOLDER", "\"\"MiraTixion Manager UNLOCK_CODE_PLACEHOLDER" }, File.ReadAllLines(log));
            }
        }

        [Fact]
        public void AWindowsUserNewToAnInstallWithRealUsersIsNoAdmin()
        {
            using (var admin = new TempFolder())
            using (var splash = new frmSplash())
            {
                var users = new global::SolreRio.PermissionsManager(admin.Path, Environment.MachineName, Environment.UserName);
                // The permissions store in the temporary folder is injected into the splash's
                // private field, so createUserIfNotFound works on it.
                typeof(frmSplash).GetField("m_PermissionManager", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(splash, users);
                var create = typeof(frmSplash).GetMethod("createUserIfNotFound", BindingFlags.NonPublic | BindingFlags.Instance);
                // The first user in an empty store is put in the admin group.
                Assert.True((bool)create.Invoke(splash, new object[] { "first" }));
                Assert.Equal(new[] { "MiraTix Admin Group" }, users.GetUser(users.FindUser("first")).GroupAssociations);
                users.AddUser("boss", "pw", new System.Collections.Generic.List<string> { "MiraTix Admin Group" }, new System.Collections.Generic.List<global::SolreRio.Permission>());
                // Once a real admin exists, a newcomer gets only the user group.
                Assert.True((bool)create.Invoke(splash, new object[] { "newcomer" }));
                Assert.Equal(new[] { "MiraTix User Group" }, users.GetUser(users.FindUser("newcomer")).GroupAssociations);
            }
        }

        [Fact]
        public void FormsProgramOlderThanTheMinimumIsRefused()
        {
            using (var splash = new frmSplash())
            {
                var versionField = typeof(frmSplash).GetField("m_ZALDERENFormsVersion", BindingFlags.NonPublic | BindingFlags.Instance);
                var check = typeof(frmSplash).GetMethod("IsZALDERENFormsMinimumVersion", BindingFlags.NonPublic | BindingFlags.Instance);
                // The refusal shows a message box: close it as soon as it opens.
                var closer = new Timer { Interval = 200 };
                // Every open form except the splash is closed, which dismisses the refusal message
                // without blocking the test.
                closer.Tick += (s, e) => { foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => !(f is frmSplash)).ToList()) form.Close(); };
                closer.Start();
                try
                {
                    // 6.5.0 is refused, while 8.8.9 and 10.0.0 pass. 10.0.0 passing shows the
                    // parts compare as numbers, since as text it would sort below 8.8.9.
                    versionField.SetValue(splash, "6.5.0");
                    Assert.False((bool)check.Invoke(splash, null));
                    versionField.SetValue(splash, "8.8.9");
                    Assert.True((bool)check.Invoke(splash, null));
                    versionField.SetValue(splash, "10.0.0");
                    Assert.True((bool)check.Invoke(splash, null));
                }
                finally
                {
                    // The timer is stopped even if an assertion fails, so it does not close forms
                    // in later tests.
                    closer.Stop();
                }
            }
        }
    }
}
