/*
 * Runs the updater against a throwaway install folder and a local HTTP server to check what
 * changes on disk after an update. UpdateSite builds both folders: the constructor installs old
 * files and a local version list, and Publish places newer files with their version list on the
 * server. Run drives UpdateManager in-process and waits for its Finished stage. Two tests also
 * start DaldaNor.exe as a separate process, so the copier stub can replace the EXE after the
 * updater exits. Each site is disposed after use, which stops the server and deletes the folders.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using DaldaNor;
using DalriRen;
using MiraTix.Common;
using TorvoVan;
using Xunit;

namespace MiraTix.Tests.Updater
{
    /// <summary>An installed program folder and an update server folder on loopback.</summary>
    public sealed class UpdateSite : System.IDisposable
    {
        public TempFolder App { get; } = new TempFolder();
        public TempFolder Server { get; } = new TempFolder();
        public LoopbackServer Http { get; }
        public string Outstanding => App.File("OutstandingUpdateFiles.txt");

        public UpdateSite()
        {
            // The lambda's argument is passed as the port argument of Python's http.server, and
            // Http.Port goes into the URL below. The server publishes the Server folder, so server
            // files live under "updates/".
            Http = new LoopbackServer("/usr/bin/python3", p => $"-m http.server --bind 127.0.0.1 --directory {Server.Path} {p}");
            // ServerUpdateFolder matches the "updates/" prefix that Publish writes under, so URL
            // plus folder resolves to the published files.
            var settings = new LocalSettings { ServerURL = $"http://127.0.0.1:{Http.Port}/", ServerUpdateFolder = "updates/" };
            SettingsUtils.SaveLocalSettingsFile(settings, new FileFunctions("PC", "me"), App.Path);
            App.File("readme.txt", "old readme");
            App.File("rates.xml", "old rates");
            App.File("ValdaTra.exe", "old exe");
            var local = new FileVersionList();
            // The installed versions are 1.0.0, 1.0.0 and 8.0.0. Publish lists 2.0.0, 2.0.0 and
            // 9.0.0, so each file has a newer version on the server.
            local.GeneralFileVersionList.Add(new FileVersionDetails("readme.txt", new VersionNumber("1.0.0"), ""));
            local.DataFileVersionList.Add(new DataFileVersionDetails("rates.xml", new VersionNumber("1.0.0"), new VersionNumber("1.0.0"), "", new VersionNumber(), ""));
            local.EXEFileVersionList.Add(new EXEFileVersionDetails("ValdaTra.exe", new VersionNumber("8.0.0"), ""));
            Save(local, App.File("Updates/LocalFileDetails.xml"));
        }

        public void Publish(bool beingUpdated)
        {
            Server.File("updates/readme.txt", "new readme");
            Server.File("updates/rates.xml", "new rates");
            Server.File("updates/ValdaTra.exe", "new exe");
            // The third test passes true here and expects nothing on the install to change.
            var list = new FileVersionList { BeingUpdated = beingUpdated };
            list.GeneralFileVersionList.Add(new FileVersionDetails("readme.txt", new VersionNumber("2.0.0"), ""));
            list.DataFileVersionList.Add(new DataFileVersionDetails("rates.xml", new VersionNumber("2.0.0"), new VersionNumber("1.0.0"), "", new VersionNumber(), ""));
            list.EXEFileVersionList.Add(new EXEFileVersionDetails("ValdaTra.exe", new VersionNumber("9.0.0"), ""));
            Save(list, Server.File("updates/ServerFileDetails.xml"));
        }

        public static void Save(FileVersionList list, string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // File.Create truncates an existing file, so the test can rewrite
            // ServerFileDetails.xml with a new version.
            using (var stream = File.Create(path)) new XmlSerializer(typeof(FileVersionList)).Serialize(stream, list);
        }

        /// <summary>One run through the updater's UpdateManager, as DaldaNor /s makes it.</summary>
        public List<string> Run()
        {
            var errors = new List<string>();
            var finished = new ManualResetEventSlim();
            // The callback records every Error message and sets the event at the Finished stage.
            // Run waits on that event, because Start returns before the update is done.
            var manager = new UpdateManager((type, stage, message, percent) =>
            {
                if (type == AutoUpdate.MessageType.Error) errors.Add(message);
                if (stage == AutoUpdate.UpdateProcessStage.Finished) finished.Set();
            }, Outstanding, "||", true, App.Path);
            manager.ErrorThrown += (s, e) => errors.Add(e.ErrorMessage);
            manager.Start();
            // If Finished is not reported within 60 s, the test fails here instead of hanging.
            Assert.True(finished.Wait(60000));
            return errors;
        }

        /// <summary>
        /// Each read reloads the XML from disk, so it shows what the last run saved.
        /// </summary>
        public FileVersionList Local => AutoUpdate.loadFileVersionList(App.File("Updates/LocalFileDetails.xml"));

        public void Dispose()
        {
            // The HTTP process stops before the folders are deleted, so the server does not hold
            // files under the Server folder.
            Http.Dispose();
            App.Dispose();
            Server.Dispose();
        }
    }

    public class UpdaterTests
    {
        [Fact]
        public void UpdateInstallsNewFilesAndListsThePendingExeForTheCopierOnce()
        {
            // Both runs must finish without errors; the second one must not add a duplicate line
            // for the EXE.
            using (var site = new UpdateSite())
            {
                site.Publish(false);
                Assert.Empty(site.Run());
                Assert.Equal("new readme", File.ReadAllText(site.App.File("readme.txt")));
                Assert.Equal("new rates", File.ReadAllText(site.App.File("rates.xml")));
                // The updater leaves the EXE untouched, yet it records 9.0.0 below. Only the
                // copier replaces the EXE contents, using the Outstanding list.
                Assert.Equal("old exe", File.ReadAllText(site.App.File("ValdaTra.exe")));
                var local = site.Local;
                Assert.Equal("2.0.0", local.GeneralFileVersionList[0].VersionNumber.ToString());
                Assert.Equal("2.0.0", local.DataFileVersionList[0].VersionNumber.ToString());
                Assert.Equal("9.0.0", local.EXEFileVersionList[0].VersionNumber.ToString());
                // Assert.Single requires the Outstanding file to hold exactly one line.
                string line = Assert.Single(File.ReadAllLines(site.Outstanding));
                Assert.EndsWith("ValdaTra.exe", line);
                Assert.Contains("||", line);

                // A newer EXE before the copier has run: the pending one stays listed, once.
                site.Server.File("updates/ValdaTra.exe", "newer exe");
                // The server list is reloaded and saved with the EXE at 10.0.0, so the EXE is
                // newer again while the 9.0.0 entry is still pending.
                var list = AutoUpdate.loadFileVersionList(site.Server.File("updates/ServerFileDetails.xml"));
                list.EXEFileVersionList[0].VersionNumber = new VersionNumber("10.0.0");
                UpdateSite.Save(list, site.Server.File("updates/ServerFileDetails.xml"));
                Assert.Empty(site.Run());
                Assert.EndsWith("ValdaTra.exe", Assert.Single(File.ReadAllLines(site.Outstanding)));
            }
        }

        [Fact]
        public void SilentRunFromAnotherFolderHandsTheExeToTheCopierAndThenIsUpToDate()
        {
            // The updater runs as a separate process here, started from the bin folder instead of
            // the install folder.
            using (var site = new UpdateSite())
            using (var bin = new TempFolder())
            {
                site.Publish(false);
                string built = Path.Combine(Launcher.LauncherTests.Root, "013_DaldaNor", "bin", "Debug", "net48");
                // Only files missing from the install folder are copied, so the old readme, rates,
                // EXE and saved settings are kept.
                foreach (string file in Directory.GetFiles(built))
                    if (!File.Exists(Path.Combine(site.App.Path, Path.GetFileName(file)))) File.Copy(file, Path.Combine(site.App.Path, Path.GetFileName(file)));
                string copier = Path.Combine(Launcher.LauncherTests.Root, "stubs", "ZALDERENSilentFileCopier", "bin", "Debug", "net48", "ZALDERENSilentFileCopier.exe");
                // A shell wrapper named like the copier runs the copier stub under mono, passing
                // all arguments through.
                File.WriteAllText(bin.File("ZALDERENSilentFileCopier"), $"#!/bin/sh\nexec mono '{copier}' \"$@\"\n");
                System.Diagnostics.Process.Start("/bin/chmod", $"+x '{bin.File("ZALDERENSilentFileCopier")}'").WaitForExit();

                // While another updater runs (here a process holding its marker window), this one
                // stops before it starts updating.
                string marker = "import ctypes, time; u = ctypes.CDLL('" + site.App.File("libUser32.so") + "'); print(u.CreateWindowEx(0, b'STATIC', b'ZALDERENSmartAutoUpdateRunning', 0, 0, 0, 0, 0, None, None, None, None), flush=True); time.sleep(120)";
                // Standard output is redirected so that ReadLine below blocks until Python has
                // printed the window handle, so the marker window exists before the second updater
                // starts.
                var other = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("/usr/bin/python3", $"-c \"{marker}\"") { UseShellExecute = false, RedirectStandardOutput = true });
                System.Diagnostics.Process second = null;
                try
                {
                    other.StandardOutput.ReadLine();
                    second = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("mono", $"\"{site.App.File("DaldaNor.exe")}\" /s") { UseShellExecute = false, WorkingDirectory = bin.Path });
                    // The install folder must not get AutoUpdateRunning.run within 5 s, which
                    // shows the second updater stopped early.
                    Assert.False(LoopbackServer.WaitFor(() => File.Exists(site.App.File("AutoUpdateRunning.run")), 5000));
                }
                finally
                {
                    // Both processes are killed even when an assertion fails, so no process
                    // lingers.
                    foreach (var process in new[] { second, other })
                        if (process != null && !process.HasExited) { process.Kill(); process.WaitForExit(); }
                }

                // Started from another folder, as the launcher starts it: the copier finds the list where the updater wrote it.
                Launcher.LauncherTests.Run(Path.Combine(site.App.Path, "DaldaNor.exe"), "/s", bin.Path, bin.Path);
                Assert.Equal("new readme", File.ReadAllText(site.App.File("readme.txt")));
                // The copier finishes after the updater process, so the test polls until the EXE
                // holds the new contents and the run file is gone.
                Assert.True(LoopbackServer.WaitFor(() => File.ReadAllText(site.App.File("ValdaTra.exe")) == "new exe" && !File.Exists(site.App.File("AutoUpdateRunning.run"))));
                Assert.False(File.Exists(site.Outstanding));

                // Once the versions match, a local edit must survive another run, and no
                // outstanding list may appear.
                File.WriteAllText(site.App.File("readme.txt"), "edited locally");
                Assert.Empty(site.Run());
                Assert.Equal("edited locally", File.ReadAllText(site.App.File("readme.txt")));
                Assert.False(File.Exists(site.Outstanding));
            }
        }

        [Fact]
        public void ServerListBeingUpdatedChangesNothing()
        {
            // Errors from Run are ignored here; only the unchanged files, versions and absence of
            // a pending list are checked.
            using (var site = new UpdateSite())
            {
                site.Publish(true);
                site.Run();
                Assert.Equal("old readme", File.ReadAllText(site.App.File("readme.txt")));
                Assert.Equal("1.0.0", site.Local.GeneralFileVersionList[0].VersionNumber.ToString());
                Assert.False(File.Exists(site.Outstanding));
            }
        }
    }
}
