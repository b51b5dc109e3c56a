/*
 * Drives a ZALDERENManager against the sync service it hosts in this process, with a
 * SyncServiceDevice acting as the handheld at a fixed loopback URL. Both tests share one manager,
 * built lazily under a lock. Its ConnectedChanged events are gathered into a shared list as
 * "status uid" strings. The tests clear that list before starting a device and then poll it.
 * Results are awaited with LoopbackServer.WaitFor, watching IsDownloadInProgress or
 * CommandStatusChanged, and are not assumed to be ready when a call returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HandheldDevice;
using MiraTix.CALTETIA.Common;
using MiraTix.DeviceCommunication;
using MiraTix.DeviceCommunication.ZALDERENSyncService;
using MiraTix.Tests.Manager;
using Xunit;

namespace MiraTix.Tests.DeviceCommunication
{
    /// <summary>
    /// The desktop's ZALDERENManager hosting the sync service in this process (the endpoints of the
    /// app's own config, on loopback), and the handheld device stand-in talking to it.
    /// </summary>
    public class SyncServiceTests
    {
        /// <summary>
        /// The service's address is not chosen with FreePort, because the device must reach the
        /// endpoint that the hosted service opens, so this value has to match it.
        /// </summary>
        private const string DeviceUrl = "http://localhost:8080/ZALDERENSync";
        private static readonly object Gate = new object();
        private static ZALDERENManager _manager;
        private static readonly TempFolder Working = new TempFolder();
        /// <summary>
        /// Filled by the ConnectedChanged handler, so every read and write locks the list itself;
        /// tests wait for "1 tester" after a device starts and for "0 tester" after it is dropped.
        /// </summary>
        private static readonly List<string> Connections = new List<string>();

        /// <summary>The manager connected to its in-process service, made once for the process.</summary>
        private static ZALDERENManager Manager()
        {
            // The lock makes the first caller build the manager while any other waits, so the
            // singleton and its event handler are set up once.
            lock (Gate)
            {
                if (_manager != null) return _manager;
                // Reading Profile forces ManagerSetup's lazy user profile to be created before the
                // manager is made.
                var profile = ManagerSetup.Profile;
                var manager = ZALDERENManager.setSingletonInstance("tester", Working.Path);
                // Subscribed before CheckServiceInstalled, so a connection change raised while the
                // service starts is not missed.
                manager.ConnectedChanged += (status, uid) => { lock (Connections) Connections.Add(status + " " + uid); };
                manager.CheckServiceInstalled(AppDomain.CurrentDomain.BaseDirectory);
                // Waits up to 30 seconds for the hosted service to report CONNECTED; on failure
                // the message carries the status and the error text.
                Assert.True(LoopbackServer.WaitFor(() => manager.CurrentSyncStatus == MobileConnectionState.CONNECTED.ToString(), 30000), manager.CurrentSyncStatus + " " + manager.CurrentSyncErrorMsg);
                // Stored only after the wait succeeds; if the assert throws, _manager stays null
                // and the next test tries again.
                return _manager = manager;
            }
        }

        /// <summary>
        /// Used after getPhoneList, uploadToPhone and deleteInspections to wait up to 30 seconds
        /// for IsDownloadInProgress to clear before results are checked.
        /// </summary>
        private static void WaitForCompleted(ZALDERENManager manager)
        {
            Assert.True(LoopbackServer.WaitFor(() => !manager.IsDownloadInProgress, 30000));
        }

        [Fact]
        public void DesktopListsSendsFetchesAndDeletesTheDevicesInspections()
        {
            var manager = Manager();
            using (var device = new TempFolder())
            using (var pc = new TempFolder())
            {
                // The report is given a LocalFormPath so that the listing can be checked to return
                // it as LocalPCFilePath.
                var report = ImportInspectionTests.Report("12 Smith Rd", "Ann");
                report.LocalFormPath = "/forms/smith.frm";
                utils.SaveXml(device.File("smith.adli"), report);
                var phone = new SyncServiceDevice(DeviceUrl, "tester", device.Path);
                // Cleared before Start, so an entry left from an earlier test cannot satisfy the
                // wait below.
                lock (Connections) Connections.Clear();
                phone.Start();
                try
                {
                    Assert.True(LoopbackServer.WaitFor(() => { lock (Connections) return Connections.Contains("1 tester"); }, 30000));
                    manager.getPhoneList();
                    WaitForCompleted(manager);
                    var listed = Assert.Single(manager.PhoneFileList);
                    Assert.Equal("smith.adli", listed.Name);
                    Assert.Equal("12 Smith Rd", listed.Address);
                    Assert.Equal("/forms/smith.frm", listed.LocalPCFilePath);

                    string toSend = pc.File("jones.adli", "<Property />");
                    manager.uploadToPhone(new[] { toSend });
                    WaitForCompleted(manager);
                    Assert.Equal("<Property />", File.ReadAllText(device.File("jones.adli")));

                    // The download is followed through CommandStatusChanged, waiting for
                    // Status.UploadComplete, and the fetched file is compared with the copy in the
                    // manager's working folder.
                    var received = new List<Status>();
                    manager.CommandStatusChanged += received.Add;
                    manager.initDownloadFromPhone(new[] { "smith.adli" });
                    Assert.True(LoopbackServer.WaitFor(() => received.Contains(Status.UploadComplete), 30000));
                    Assert.Equal(File.ReadAllText(device.File("smith.adli")), File.ReadAllText(Path.Combine(Working.Path, "smith.adli")));
                    // Puts the shared manager back to Idle and removes this handler, so the delete
                    // below and later tests do not see this download's state.
                    manager.updateSyncStatus(Status.Idle);
                    manager.CommandStatusChanged -= received.Add;

                    // Only jones.adli is named, and smith.adli is checked to remain, so the delete
                    // is shown to touch just the named files.
                    manager.deleteInspections(new[] { "jones.adli" });
                    WaitForCompleted(manager);
                    Assert.False(File.Exists(device.File("jones.adli")));
                    Assert.True(File.Exists(device.File("smith.adli")));
                }
                finally
                {
                    // Stopped in finally, so a failed assert does not leave the device running
                    // into the next test.
                    phone.Stop();
                }
            }
        }

        [Fact]
        public void DeviceThatFallsSilentIsDroppedAndAnUnknownOneRefused()
        {
            var manager = Manager();
            using (var device = new TempFolder())
            {
                // A username the manager does not know is refused at Auth with NoMatchingUsername,
                // without starting that device.
                Assert.Equal(ConnectionStatus.NoMatchingUsername, new SyncServiceDevice(DeviceUrl, "nobody", device.Path).Auth());
                var phone = new SyncServiceDevice(DeviceUrl, "tester", device.Path);
                lock (Connections) Connections.Clear();
                phone.Start();
                Assert.True(LoopbackServer.WaitFor(() => { lock (Connections) return Connections.Contains("1 tester"); }, 30000));
                phone.Stop();
                // The service's heartbeat finds the device silent and reports it gone.
                Assert.True(LoopbackServer.WaitFor(() => { lock (Connections) return Connections.Contains("0 tester"); }, 30000));
            }
        }
    }
}
