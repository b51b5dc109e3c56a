/*
 * Runs desktop-side classes without any WPF type. A report retrieved from a handheld becomes a
 * form file, which is listed in history, validated and sent back as a mobile file. Send, delete
 * and retrieve tasks run through the shared sync manager over a loopback TCP connection to a
 * simulated handheld, and they complete only on that device's answers. Other tests cover writing a
 * typed address into a new form, capping and reloading history, and explorer copy, move, delete
 * and favourites. Most tests start from Profile(), and the TCP tests share JoinedOverTcp;
 * temporary folders play the device and the PC and are removed on dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BrateNia;
using ElbeNor.Model;
using ElbeNor.Utils;
using MiraTix.CALTETIA.Common;
using MiraTix.Manager;
using MiraTix.DeviceCommunication.TcpCommunicationsFramework;
using MiraTix.DeviceCommunication.TcpCommunicationsFramework.Models;
using MiraTix.DeviceCommunication.ZALDERENSyncService;
using MiraTix.Tests.DeviceCommunication;
using MiraTix.Tests.Manager;
using MiteNor.ZALDERENForms.CustomControls.Explorer;
using MiteNor.ZALDERENForms.CustomControls.Explorer.IO;
using SolreRio;
using Xunit;
using ZenriTo;

namespace MiraTix.Tests.Desktop
{
    // The desktop app's classes that touch no WPF type, as its jobs run them.
    public class DesktopTests
    {
        /// <summary>
        /// Returns the shared manager profile ready for the desktop classes. The thread culture is
        /// fixed to en-AU, so culture-dependent parsing and formatting do not vary with the
        /// machine. When no registration is current, a single empty licence is installed and
        /// selected at index 0, so CurrentRego is no longer null. The user settings folder is
        /// created up front, so anything later written under it finds its folder.
        /// </summary>
        private static UserProfile Profile()
        {
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-AU");
            var profile = ManagerSetup.Profile;
            if (profile.CurrentRego == null)
            {
                // Unregistered, as the launcher leaves it when no licence is valid.
                profile.MiraTixRegos = new List<LicenseDetails> { new LicenseDetails() };
                profile.ChangeCurrentRego(0);
            }
            // The profile is cast to User only to reach UserSettingsPath.
            Directory.CreateDirectory(((User)profile).UserSettingsPath);
            return profile;
        }

        [Fact]
        public void RetrievedInspectionIsSavedAsAFormAndListedInHistory()
        {
            var profile = Profile();
            using (var dir = new TempFolder())
            {
                // The form is built from a template title, so the retrieved report has a real form
                // file to be written into.
                string form = dir.File("12 Smith Rd.frm");
                ZALDERENFormFile.MakeZALDERENFormFile(form, "AU-VIC-RE-PM-001 @1.0.0");
                // Made on the device: no form path, and an item photo beside the retrieved file.
                var report = ImportInspectionTests.Report("12 Smith Rd, Richmond VIC 3121", "Ann Lee");
                // The expected photo lands in a folder named with the first 20 characters of the
                // address, "12 Smith Rd, Richmon". Its device prefix -1234 is swapped for the
                // form's name, giving "12 Smith Rd_image0001.jpg".
                report.Rooms[0].Items[0].ImageFiles.Add(@"\My Documents\-1234_image0001.jpg");
                string mobile = dir.File("smith.adli");
                utils.SaveXml(mobile, report);
                // The photo exists only beside the .adli file and not at the device path, so
                // conversion must find it by its file name in the retrieved file's folder.
                dir.File("-1234_image0001.jpg", "jpeg");

                // As MainViewModel joins the sync manager's file manager to its user.
                var files = ZALDERENFileManager.SetFileMangerSingletonInstance();
                files.CurrentUser = profile;
                // FilePath names the downloaded mobile file, and TempLocalPCPath names the form it
                // is converted into.
                var retrieved = new RemoteFile(report) { FilePath = mobile, TempLocalPCPath = form };
                Assert.True(files.MobileFileToZALDERENForm(retrieved));
                Assert.True(File.Exists(Path.Combine(profile.CurrentUserSettings.LocalPhotosFolder, "12 Smith Rd, Richmon", "12 Smith Rd_image0001.jpg")));

                // The form is reopened from disk, so the assertions read what conversion wrote and
                // not the in-memory report.
                var saved = new LibraryItem(new FileInfo(form), profile);
                Assert.Equal("Ann Lee", saved.TenantName);
                // Behind the licence check: no valid registration leaves a trial form.
                Assert.Equal(LibraryItem.enumZALDERENSource.LocalTrialLicense, saved.ZALDERENSource);
                // Conversion also records the form in the shared history under its path, with the
                // report's full address.
                Assert.Equal("12 Smith Rd, Richmond VIC 3121", HistoryManager.Instance.History.First(h => h.FilePath == form).Address);

                // Sending it back: the item is valid and becomes the handheld's .adli file.
                Assert.True(files.ValidateProperty(saved));
                // The report is turned back into a property for the handheld, and exactly one file
                // whose name starts with the given name must appear in the mobile inspection
                // folder.
                Assert.True(files.MakeMobileFile(saved.ToProperty(report, false), "Smith"));
                Assert.Single(Directory.GetFiles(profile.CurrentUserSettings.MobileInspectionPath, "Smith*.adli"));

                // An address made only of separators and spaces fails validation, just as an empty
                // one would.
                saved.Address = ", ,";
                Assert.False(files.ValidateProperty(saved));
            }
        }

        // As the app joins a TCP device: SyncManager listens to the connection and its task manager
        // works through it (SetConnectedClient goes on to App's templates, a WPF type that Mono
        // cannot load, so the client is handed on here).
        private static (TcpFramework, HandheldDevice.TcpDevice, SyncManager, TaskManager) JoinedOverTcp(string deviceFolder)
        {
            // A free port is taken so parallel or repeated runs don't collide; the device folder
            // is where the handheld's files live.
            int port = LoopbackServer.FreePort();
            var (framework, connections) = TcpFrameworkTests.Listening(port, new RecordingListener { Folder = deviceFolder });
            var phone = new HandheldDevice.TcpDevice(deviceFolder);
            Assert.True(phone.Connect("127.0.0.1", port));
            // The connection list is filled from the framework's thread, so it is read under its
            // lock while waiting for the one connection.
            Assert.True(LoopbackServer.WaitFor(() => { lock (connections) return connections.Count == 1; }, 60000));
            TcpConnectionInstance instance = connections[0].Instance;
            var sync = SyncManager.Instance;
            // A fresh instruction set is used, because the sync manager is a singleton and files
            // listed by an earlier test would otherwise stay on it.
            sync.InstructionSet = new InternalToolKit.Components.Collections.ThreadSafeObservableCollection<RemoteFile>();
            instance.SetListener(sync);
            // The task manager is read from the private _taskManager field by reflection, so
            // renaming that field breaks every TCP test here.
            var tasks = (TaskManager)typeof(SyncManager).GetField("_taskManager", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sync);
            tasks.SetClient(instance);
            return (framework, phone, sync, tasks);
        }

        [Fact]
        public void SendAndRemoveOverTcpCompleteThroughSyncManagerOnTheDevicesAnswers()
        {
            Profile();
            using (var device = new TempFolder())
            using (var pc = new TempFolder())
            {
                // The device already holds smith.adli; the later send of that name must not
                // overwrite it, and the delete must remove it.
                device.File("smith.adli", "<Property />");
                var (framework, phone, sync, tasks) = JoinedOverTcp(device.Path);
                using (framework)
                {
                    // Listed for sending as PrepareLibraryItemsForDownload lists them.
                    RemoteFile Listed(string name)
                    {
                        // Each listed file is a real file on the PC side, so the send has content
                        // to transfer.
                        var file = new RemoteFile { Name = name, FilePath = pc.File(name, "<Property />"), Task = RemoteFile.Tasks.SendToDevice };
                        sync.InstructionSet.Add(file);
                        return file;
                    }
                    var sent = Listed("jones.adli");
                    var second = Listed("brown.adli");
                    // Only the device's copy is meant here, so no PC path is given.
                    var held = new RemoteFile { Name = "smith.adli", ExistsOnRemote = true };
                    sync.AddTask(new ElbeNor.Model.Task(RemoteFile.Tasks.SendToDevice, new[] { sent }));
                    // While it is being sent, a second send and a removal are queued at once: each
                    // runs and completes on the device's answers.
                    sync.AddTask(new ElbeNor.Model.Task(RemoteFile.Tasks.SendToDevice, new[] { second }));
                    // A send of a file the device already holds sends nothing and completes too.
                    sync.AddTask(new ElbeNor.Model.Task(RemoteFile.Tasks.SendToDevice, new[] { new RemoteFile { Name = "smith.adli", FilePath = pc.File("smith.adli", "<Property />"), ExistsOnRemote = true } }));
                    sync.AddTask(new ElbeNor.Model.Task(RemoteFile.Tasks.DeleteRemoteFile, new[] { held }));
                    // All three states must be reached and no task may be left current; on a
                    // timeout the message shows each state and the current command.
                    Assert.True(LoopbackServer.WaitFor(() => sent.Task == RemoteFile.Tasks.SentToDevice && second.Task == RemoteFile.Tasks.SentToDevice
                        && held.Task == RemoteFile.Tasks.RemoteFileRemoved && tasks.CurrentTask == null, 30000),
                        string.Join(", ", sent.Task, second.Task, held.Task, tasks.CurrentTask?.Command));
                    // The device folder is checked directly: both sent files arrived and the
                    // deleted one is gone.
                    Assert.True(File.Exists(device.File("jones.adli")));
                    Assert.True(File.Exists(device.File("brown.adli")));
                    Assert.False(File.Exists(device.File("smith.adli")));
                    phone.Disconnect();
                }
            }
        }

        [Fact]
        public void RetrievesQueuedAtOnceGoOnByThemselvesPastAFileTheDeviceLacks()
        {
            var profile = Profile();
            using (var device = new TempFolder())
            using (var pc = new TempFolder())
            {
                // The task manager is not needed here, since retrieves are queued only through the
                // sync manager.
                var (framework, phone, sync, _) = JoinedOverTcp(device.Path);
                // What MainViewModel.Load joins to FileUploadCompleted (SaveUploadedFiles), whose
                // WPF fields keep the view model from loading under Mono: convert the files, remove
                // the converted ones from the device, go on with the tasks.
                SyncManager.FilesUploaded import = files => System.Threading.ThreadPool.QueueUserWorkItem(_ =>
                {
                    var list = files.ToList();
                    sync.FileManager.MobileFileToZALDERENForm(list);
                    // Only files that conversion marked Completed are removed from the device; a
                    // file that failed keeps its state.
                    var converted = list.Where(f => f.Task == RemoteFile.Tasks.Completed).ToList();
                    converted.ForEach(f => f.Task = RemoteFile.Tasks.DeleteRemoteFile);
                    // The delete task is queued only when something was converted, and RunTasks
                    // then resumes whatever is waiting.
                    if (converted.Count > 0)
                        sync.AddTask(new ElbeNor.Model.Task(RemoteFile.Tasks.DeleteRemoteFile, converted));
                    sync.RunTasks();
                });
                // The handler is removed at the end, so other tests using the same singleton do
                // not trigger this import.
                sync.FileUploadCompleted += import;
                sync.FileManager.CurrentUser = profile;
                using (framework)
                {
                    var retrieves = new[] { "jones", "smith", "brown" }.Select(name =>
                    {
                        var report = ImportInspectionTests.Report("1 " + name + " St, Richmond VIC 3121", name);
                        // The jones report is never written to the device, so its retrieve must
                        // fail without stopping the next two.
                        if (name != "jones")
                            utils.SaveXml(device.File(name + ".adli"), report);
                        // Each goes back into its form on the PC.
                        ZALDERENFormFile.MakeZALDERENFormFile(pc.File(name + ".frm"), "AU-VIC-RE-PM-001 @1.0.0");
                        return new RemoteFile(report) { Name = name + ".adli", ExistsOnRemote = true, TempLocalPCPath = pc.File(name + ".frm") };
                    }).ToList();

                    // One task per file, as PrepPareFilesForUpload queues them; the first runs at once.
                    foreach (RemoteFile file in retrieves)
                        sync.AddTask(new ElbeNor.Model.Task(RemoteFile.Tasks.RetrieveFromDevice, file));

                    // Waits until every file has reached an end state: Failed for a missing file,
                    // or RemoteFileRemoved once it was converted and deleted.
                    Assert.True(LoopbackServer.WaitFor(() => retrieves.All(f => f.Task == RemoteFile.Tasks.Failed || f.Task == RemoteFile.Tasks.RemoteFileRemoved), 30000),
                        string.Join(", ", retrieves.Select(f => f.Task)));
                    Assert.Equal(RemoteFile.Tasks.Failed, retrieves[0].Task);
                    // The smith and brown forms are reopened from disk, and each carries its own
                    // report's address.
                    Assert.Equal(new[] { "1 smith St, Richmond VIC 3121", "1 brown St, Richmond VIC 3121" }, retrieves.Skip(1).Select(f => new LibraryItem(new FileInfo(f.TempLocalPCPath), profile).Address));
                    // No .adli file is left on the device, which shows both converted files were
                    // also removed there.
                    Assert.Empty(Directory.GetFiles(device.Path, "*.adli"));
                    phone.Disconnect();
                }
                sync.FileUploadCompleted -= import;
            }
        }

        [Fact]
        public void AddressTypedForANewInspectionIsWrittenIntoItsForm()
        {
            var profile = Profile();
            using (var dir = new TempFolder())
            {
                // As SetPreviewFormFromTemplate makes the preview, then the AddressBox sets its address.
                string form = dir.File("new.frm");
                // GetFormTitle maps the report name to the template title the form is created
                // from.
                ZALDERENFormFile.MakeZALDERENFormFile(form, profile.LocalSettings.GetFormTitle("Entry Condition Report"));
                var files = ZALDERENFileManager.SetFileMangerSingletonInstance();
                files.CurrentUser = profile;
                // The form is opened through the file manager with the current user set; being
                // new, its address starts empty.
                LibraryItem preview = files.ToLibraryItem(form);
                preview.IsInPreviewMode = true;
                Assert.Equal(string.Empty, preview.Address);
                preview.Address = "21 High St, Northcote VIC 3070";
                preview.Save();

                // The form is read back from disk, which shows Save wrote the preview's address
                // into the form and that the result passes validation.
                var saved = new LibraryItem(new FileInfo(form), profile);
                Assert.Equal("21 High St, Northcote VIC 3070", saved.Address);
                Assert.True(files.ValidateProperty(saved));
            }
        }

        [Fact]
        public void HistoryKeepsTheNewestWithinItsCapacityAndReloads()
        {
            Profile();
            var history = new HistoryManager();
            // The history is cleared first, because SaveHistory and LoadHistory share persisted
            // storage with other HistoryManager instances.
            history.ClearHistory();
            // A capacity of 0 is refused with an Exception of exactly that type, since
            // Assert.Throws does not accept subclasses.
            Assert.Throws<Exception>(() => history.HistoryCapacity = 0);
            history.HistoryCapacity = 2;
            for (int i = 1; i <= 3; i++)
                history.AddToHistory(new HistoryItem("/forms/" + i + ".frm", i + " Main St", "Entry") { Date = new DateTime(2026, 1, i) });
            // Trace with capacity 2: adding 1, 2 and 3 keeps 3 and 2, newest first. Re-adding path
            // 3 changes nothing: the reload still shows "3 Main St" and not "again".
            history.AddToHistory(new HistoryItem("/forms/3.frm", "again", "Entry"));
            Assert.Equal(new[] { "/forms/3.frm", "/forms/2.frm" }, history.History.Select(h => h.FilePath));

            history.SaveHistory();
            // A new manager loads what was saved, in the same order.
            var reloaded = new HistoryManager();
            reloaded.LoadHistory();
            Assert.Equal(new[] { "3 Main St", "2 Main St" }, reloaded.History.Select(h => h.Address));
        }

        [Fact]
        public void ExplorerMakesFoldersCopiesMovesDeletesAndKeepsFavourites()
        {
            using (var dir = new TempFolder())
            {
                // Two new folders in the same place are named "New folder" and then "New folder
                // (2)".
                string first = FileSystemWrapper.CreateNewFolder(dir.Path);
                string second = FileSystemWrapper.CreateNewFolder(dir.Path);
                Assert.Equal("New folder (2)", FileSystemWrapper.GetName(second));

                string form = dir.File("a.frm", "body");
                FileSystemWrapper.MoveCopyFiles(first, new[] { form }, false, false);
                // Pasted into its own folder an item stays where it is, and the rest of the paste goes on.
                string note = dir.File("b.frm", "note");
                FileSystemWrapper.MoveCopyFiles(first, new[] { Path.Combine(first, "a.frm"), note }, false, false);
                Assert.Equal("note", File.ReadAllText(Path.Combine(first, "b.frm")));
                // A folder pasted into itself or into a folder inside it stays as it is, and the rest goes on.
                string inner = FileSystemWrapper.CreateNewFolder(first);
                string other = dir.File("c.frm", "other");
                FileSystemWrapper.MoveCopyFiles(first, new[] { first, other }, false, false);
                // This moves first into its own child inner, which must leave both where they are.
                FileSystemWrapper.MoveCopyFiles(inner, new[] { first }, true, false);
                Assert.Equal(new[] { "a.frm", "b.frm", "c.frm" }, Directory.GetFiles(first).Select(Path.GetFileName).OrderBy(n => n));
                Assert.Equal(new[] { inner }, Directory.GetDirectories(first));
                // inner is empty here, so a plain Directory.Delete removes it before the move.
                Directory.Delete(inner);
                FileSystemWrapper.MoveCopyFiles(second, new[] { first }, true, false);
                // The original a.frm was copied earlier, never moved, so it still exists after its
                // folder's copy is moved.
                Assert.True(File.Exists(form));
                Assert.False(Directory.Exists(first));
                // The moved folder keeps its name inside the destination, along with its contents.
                Assert.Equal("body", File.ReadAllText(Path.Combine(second, FileSystemWrapper.GetName(first), "a.frm")));

                // Delete (Shift+Delete: for good) of a file and a folder with its contents.
                MiteNor.ZALDERENForms.CustomControls.Explorer.Data.DirInfoDeleteHandler.Delete(new[] { new DirInfo(new FileInfo(form)), new DirInfo(new DirectoryInfo(second)) }, true);
                Assert.False(File.Exists(form) || Directory.Exists(second));

                // The second argument false makes the pinned item unremovable; the list is saved
                // to the given folder and read back in the same order.
                PinnedItem.SaveFavouriteItems(new List<PinnedItem> { new PinnedItem(second), new PinnedItem(dir.Path, false) }, dir.Path);
                var pinned = PinnedItem.LoadFavouriteItems(dir.Path);
                Assert.Equal(new[] { second, dir.Path }, pinned.Select(p => p.Path));
                Assert.False(pinned[1].CanBeUnpinned);
            }
        }
    }
}
