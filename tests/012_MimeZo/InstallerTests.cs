/*
 * Runs the installer code against scripts and stubs. A script named netsh is put on PATH and
 * records into a state file; an ActiveSync stub is used together with a folder that plays a
 * Windows Mobile device. Netsh and MobileDevice set environment variables and registry keys on
 * construction and undo them on dispose, so tests can run one after another. The setup custom
 * action, the firewall port rules, the mobile installer and the device's space checks are each
 * checked through what those recordings and files show.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using MimeZo;
using MimeZo.Installers;
using Xunit;

namespace MiraTix.Tests.Installers
{
    /// <summary>The netsh stand-in on PATH, recording into a temporary state file.</summary>
    public sealed class Netsh : IDisposable
    {
        /// <summary>
        /// The PATH in force at construction is kept, so Dispose can restore it exactly.
        /// </summary>
        private readonly string _path = Environment.GetEnvironmentVariable("PATH");
        public TempFolder Folder { get; } = new TempFolder();
        public string State => Folder.File("netsh-state.txt");
        /// <summary>
        /// With no command recorded yet, the state file is absent and this gives an empty array.
        /// </summary>
        public string[] Lines => File.Exists(State) ? File.ReadAllLines(State) : new string[0];

        public Netsh()
        {
            // The netsh scripts folder is put before the existing PATH, and NETSH_STATE tells the
            // script where to record.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Launcher.LauncherTests.Root, "stubs", "netsh") + ":" + _path);
            Environment.SetEnvironmentVariable("NETSH_STATE", State);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("PATH", _path);
            Environment.SetEnvironmentVariable("NETSH_STATE", null);
            Folder.Dispose();
        }
    }

    public class SetupTests
    {
        [Fact]
        public void SetupReservesTheUrlAndAddsTheFirewallRulesOnce()
        {
            using (var netsh = new Netsh())
            {
                var state = new Hashtable();
                // The setup hands its target folder to the custom action as DP_TargetDir.
                var installer = new Installer1 { Context = new InstallContext(null, new[] { "DP_TargetDir=/opt/miratix" }) };
                installer.Install(state);
                // Install stores TargetDir in the shared state, and Commit reads it from there.
                installer.Commit(state);
                Assert.Equal("/opt/miratix", state["TargetDir"]);
                Assert.Contains("Reserved URL: http://+:8080/ZALDERENSync", netsh.Lines);
                // The rule's program path joins the target folder and ElbeNor.exe with a
                // backslash.
                Assert.Contains(netsh.Lines, l => l.StartsWith("Rule Name: ElbeNor_IN |") && l.Contains("program=/opt/miratix\\ElbeNor.exe"));
                Assert.Contains(netsh.Lines, l => l.StartsWith("Rule Name: ElbeNor_OUT |"));

                // A second Commit adds no second rule and reserves no second URL.
                installer.Commit(state);
                Assert.Single(netsh.Lines, l => l.StartsWith("Rule Name: ElbeNor_IN |"));
                Assert.Single(netsh.Lines, l => l.StartsWith("Reserved URL:"));
            }
        }

        [Fact]
        public void PortRulesAreAddedOnceAndThenEdited()
        {
            using (var netsh = new Netsh())
            {
                Assert.False(Firewall.DoesZALDERENSyncPortRuleExist());
                Firewall.AddPortsToOpen(new[] { 8081 });
                Firewall.AddPortsToOpen(new[] { 8081 });
                // The second add of the same port records nothing more, so the count stays at 4.
                Assert.Equal(4, netsh.Lines.Length);
                Assert.True(Firewall.DoesZALDERENSyncPortRuleExist());
                Firewall.SetPortsToOpen(new[] { 8081 });
                // The edit is waited for, because it shows up in the state file only later; it
                // changes the rule without adding any line.
                Assert.True(LoopbackServer.WaitFor(() => netsh.Lines.Any(l => l.Contains("firewall set rule name=ZALDERENSyncPortTCPIn8081 new"))));
                Assert.Equal(4, netsh.Lines.Length);
            }
        }
    }

    /// <summary>ActiveSync set up by its stand-in and a Windows Mobile device that is a folder.</summary>
    public sealed class MobileDevice : IDisposable
    {
        public TempFolder Device { get; } = new TempFolder();
        public TempFolder App { get; } = new TempFolder();
        public TempFolder ActiveSync { get; } = new TempFolder();

        public MobileDevice(long storeSize)
        {
            // The StoreSize file sets the device's reported storage size in bytes.
            File.WriteAllText(Device.File("StoreSize"), storeSize.ToString());
            Environment.SetEnvironmentVariable("RAPI_DEVICE_FOLDER", Device.Path);
            // The ini uses Windows line endings for ActiveSync's application manager.
            App.File("SetupNETCFv2/NETCFv2.ini", "[CEAppManager]\r\nVersion = 1.0\r\nComponent = NETCFv2\r\n");
            App.File("SetupMiraTix/MiraTix.cab", "cab");
            Directory.CreateDirectory(App.File("MobileInspections"));
            // The CEAPPMGR stub's setup writes the registry keys that Dispose later deletes.
            Launcher.LauncherTests.Run(Path.Combine(Launcher.LauncherTests.Root, "stubs", "ActiveSync", "bin", "Debug", "net48", "CEAPPMGR.exe"), $"/setup \"{ActiveSync.Path}\"");
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("RAPI_DEVICE_FOLDER", null);
            // Passing false lets the deletion pass quietly when a key is already gone.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\CEAPPMGR.EXE", false);
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Windows CE Services", false);
            Device.Dispose();
            App.Dispose();
            ActiveSync.Dispose();
        }
    }

    public class WinMobileInstallerTests
    {
        [Fact]
        public void InstallsTheCompactFrameworkTheCabAndTheDefaultUserOntoTheDevice()
        {
            // 64 MB is enough space to install without any warning.
            using (var mobile = new MobileDevice(64 * 1024 * 1024))
            {
                var installer = new MiraTixWinMobileInstaller(mobile.App.Path);
                installer.Connect();
                Assert.True(installer.Connected);
                Assert.True(installer.CanInstall(out string warnings));
                Assert.Equal(string.Empty, warnings);

                Assert.False(installer.CompactFrameworkInstalled());
                installer.Install();
                Assert.True(installer.CompactFrameworkInstalled());
                Assert.Contains("NETCFv2.ini /SilentInstall", File.ReadAllText(Path.Combine(mobile.ActiveSync.Path, "CEAPPMGR.log")));

                // The cab is copied to the device's Temp folder and installed with wceload, which
                // is told not to delete it.
                string cab = installer.CopyCABToDevice(installer.MiraTixCABFolder, "\\MiraTix.cab");
                installer.StartMiraTixInstaller(cab);
                Assert.Equal("cab", File.ReadAllText(mobile.Device.File("Temp/MiraTix.cab")));
                Assert.Contains("wceload.exe /delete 0 \"\\Temp\\MiraTix.cab\"", File.ReadAllText(mobile.Device.File("Processes.log")));

                installer.CopyDefaultUserToDevice("anna", "secret");
                // The default user is written as name and password on two lines.
                Assert.Equal("anna" + Environment.NewLine + "secret", File.ReadAllText(mobile.Device.File("Program Files/MiraTix/MobileInspections/default.txt")));

                Assert.False(installer.MiraTixInstalled());
                // A licence file on the storage card is what marks MiraTix as installed.
                mobile.Device.File("Storage Card/Program Files/MiraTix/MobileInspections/License.txt", "licence");
                Assert.True(installer.MiraTixInstalled());
                installer.Disconnect();
                Assert.False(installer.Connected);
            }
        }

        [Fact]
        public void SpaceOnTheDeviceDecidesWhetherItCanInstall()
        {
            using (var mobile = new MobileDevice(8 * 1024 * 1024))
            {
                var installer = new MiraTixWinMobileInstaller(mobile.App.Path);
                installer.Connect();
                Assert.True(installer.CanInstall(out string warnings));
                // 8 MB still installs, but with a warning about less than 12MB; at 2 MB
                // installation is refused, below 3MB.
                Assert.Contains("less than 12MB", warnings);

                File.WriteAllText(mobile.Device.File("StoreSize"), (2 * 1024 * 1024).ToString());
                Assert.False(installer.CanInstall(out warnings));
                Assert.Contains("less than 3MB", warnings);
            }
        }

        [Fact]
        public void NoDevicePresentMeansNoConnectionAndNoSpace()
        {
            using (var mobile = new MobileDevice(64 * 1024 * 1024))
            {
                // The device folder is pointed at a path that does not exist, so no device is
                // found and the free space reads 0.
                Environment.SetEnvironmentVariable("RAPI_DEVICE_FOLDER", mobile.Device.File("absent"));
                var installer = new MiraTixWinMobileInstaller(mobile.App.Path);
                installer.Connect();
                Assert.False(installer.DevicePresent);
                Assert.False(installer.Connected);
                Assert.Equal(0, installer.GetMBFreeOnDevice());
                Assert.False(installer.CanInstall(out _));
                Assert.False(installer.MiraTixInstalled());
            }
        }
    }
}
