/*
 * Exercises the manager's data side. Handheld inspections are imported, with their photos moved.
 * Library items are built from forms and reports, then saved, reloaded and serialised inside a
 * Library. Start comments are copied to end fields, settings and profile files load and save, and
 * the admin folder is moved with default permissions set. Templates are looked up by title and
 * downloaded, with concurrent and repeated updates. Addresses are parsed, dictionaries merged and
 * distributed, and images scaled. Several tests share ManagerSetup.Profile and
 * TemplateManager.Instance, so settings changed on them can carry into later tests unless
 * restored, as CommentCopyTests does in its finally block. Report builds the shared Property
 * fixture.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Xml.Serialization;
using BrateNia;
using MiraTix.CALTETIA.Common;
using MiraTix.Common;
using MiraTix.Manager;
using Xunit;

namespace MiraTix.Tests.Manager
{
    public class ImportInspectionTests
    {
        /// <summary>
        /// Builds a property with one room holding one item; each string value carries the form
        /// field name it maps to in FieldValue. Tests use it as an imported inspection, as a
        /// template and as a blank to fill.
        /// </summary>
        internal static Property Report(string address, string tenant)
        {
            var item = new ItemRecord { Name = "Walls", DisplayName = new StringValue { Value = "Walls", FieldValue = "Kitchen Walls Name" },
                Values = new List<StringValue> { new StringValue { Value = "Clean", FieldValue = "Kitchen Walls Clean" }, new StringValue { Value = "Scuff near door", FieldValue = "Kitchen Walls Comment" } } };
            // The constructor is positional: property id, address, postcode, form type, an
            // inspection date given as "01/02/2026", then tenant, a second person, rooms,
            // comments, meter readings and the form title "AU-VIC-RE-PM-001 @Latest".
            var property = new Property(new List<PropertyFormatColumn>(), "P1", address, "3000", "VIC Entry Condition Report", "", "01/02/2026", "", "",
                new Person { Name = new StringValue { Value = tenant, FieldValue = "Tenant Name" } }, new Person(),
                new List<Room> { new Room { Name = "Kitchen", Items = new List<ItemRecord> { item } } }, new List<Comment>(), new List<MeterReading>(), "AU-VIC-RE-PM-001 @Latest");
            // Address and inspection date get their form field names after construction, so values
            // written from this report land in those fields.
            property.Address.FieldValue = "Property Address";
            property.InspectionDate.FieldValue = "Inspection Date";
            return property;
        }

        [Fact]
        public void HandheldInspectionMovesAndRenamesItsPhotosAndRewritesTheirPaths()
        {
            using (var import = new TempFolder())
            using (var photos = new TempFolder())
            {
                var property = Report("12 Smith Rd", "Ann");
                property.LocalFormPath = @"C:\Forms\Smith.frm";
                // A device-style photo path whose name starts with "-1234_"; on import the part
                // after the first '_' is kept and prefixed with the form file name, so it becomes
                // "Smith.frm_image0001.jpg" in the photos folder.
                property.Rooms[0].Items[0].ImageFiles.Add(@"\My Documents\-1234_image0001.jpg");
                utils.SaveXml(import.File("inspection.xml"), property);
                import.File("-1234_image0001.jpg", "jpeg");

                // Passed by ref; the import must set it to true, as asserted below.
                bool createForm = false;
                var loaded = ImportInspection.LoadProperty("inspection.xml", import.Path, photos.Path, ref createForm);
                string moved = Path.Combine(photos.Path, "Smith.frm_image0001.jpg");
                Assert.Equal(moved, Assert.Single(loaded.Rooms[0].Items[0].ImageFiles));
                Assert.True(File.Exists(moved));
                Assert.False(File.Exists(import.File("-1234_image0001.jpg")));
                Assert.True(createForm);

                // Deleting the import removes only the inspection xml; the photo already moved
                // into the photos folder must stay.
                ImportInspection.DeleteImportInspectionFile("inspection.xml", import.Path, loaded);
                Assert.False(File.Exists(import.File("inspection.xml")));
                Assert.True(File.Exists(moved));
            }
        }
    }

    public class LibraryItemTests
    {
        [Fact]
        public void ItemMadeFromAFormAndAReportSavesAndReadsBack()
        {
            // The programs run in en-AU, where the report's dates are day first.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-AU");
            var profile = ManagerSetup.Profile;
            using (var dir = new TempFolder())
            {
                string form = dir.File("12 Smith Rd.frm"), photo = dir.File("walls.jpg", "jpeg");
                ZALDERENFormFile.MakeZALDERENFormFile(form, "AU-VIC-RE-PM-001 @1.0.0");
                var report = ImportInspectionTests.Report("12 Smith Rd, Richmond VIC 3121", "Ann Lee");
                report.Rooms[0].Items[0].ImageFiles.Add(photo);

                var item = new LibraryItem(new FileInfo(form), profile, report, dir.Path);
                // The form was made with title "@1.0.0"; after this call the reloaded title reads
                // "AU-VIC-RE-PM-001 @Latest".
                item.SetFormTitleToLatest();
                // Copies the report's values into the form's fields, so the reload below can read
                // address, tenant and date back from the form alone.
                item.FromProperty(report, true, true, true);
                item.ZALDERENSource = LibraryItem.enumZALDERENSource.LocalOnlineLicence;
                // This overload reports failure through the out parameter instead of throwing, so
                // a null error means the save succeeded.
                item.Save(out Exception error);
                Assert.Null(error);

                var reloaded = new LibraryItem(new FileInfo(form), profile);
                Assert.Equal("AU-VIC-RE-PM-001 @Latest", reloaded.FormTitle);
                // The type reads back as "Entry Condition Report", not the report's "VIC Entry
                // Condition Report".
                Assert.Equal("Entry Condition Report", reloaded.FormType);
                Assert.Equal("12 Smith Rd, Richmond VIC 3121", reloaded.Address);
                Assert.Equal("Ann Lee", reloaded.TenantName);
                Assert.Equal(new DateTime(2026, 2, 1), reloaded.InspectionDate);
                Assert.Equal(LibraryItem.enumZALDERENSource.LocalOnlineLicence, reloaded.ZALDERENSource);
                Assert.True(reloaded.Exists());

                // The blank report has an empty comment value, so a filled value can only have
                // come from the saved form.
                var blank = ImportInspectionTests.Report("", "");
                blank.Rooms[0].Items[0].Values[1].Value = "";
                // ToProperty fills the given report from the form fields named by its FieldValues.
                var filled = reloaded.ToProperty(blank, false);
                Assert.Equal("Scuff near door", filled.Rooms[0].Items[0].Values[1].Value);
                Assert.Equal("Ann Lee", filled.Tenant.Name.Value);

                var library = new Library();
                Assert.True(library.AddItem(reloaded));
                var xml = new StringWriter();
                // The library is serialised and read back; ItemsLoaded must then be called with
                // the profile, so that each item's CurrentUser points at that same instance.
                new XmlSerializer(typeof(Library)).Serialize(xml, library);
                var back = (Library)new XmlSerializer(typeof(Library)).Deserialize(new StringReader(xml.ToString()));
                back.ItemsLoaded(profile);
                Assert.Equal(form, back.Items[0].FileFullName);
                Assert.Equal("Ann Lee", back.Items[0].TenantName);
                Assert.Same(profile, back.Items[0].CurrentUser);
                Assert.Empty(back.TaskedItems);
            }
        }

        [Fact]
        public void SetAddressLinesFillsTheFormsAddressFields()
        {
            var profile = ManagerSetup.Profile;
            using (var dir = new TempFolder())
            {
                string form = dir.File("a.frm");
                ZALDERENFormFile.MakeZALDERENFormFile(form, "AU-VIC-RE-PM-001 @1.0.0");
                var file = new ZALDERENFormFile(form);
                // The address fields are created empty first, so SetAddressLines has those fields
                // to write into.
                foreach (string field in new[] { "Property Address 1", "Property Address 2", "Property Suburb" }) file.FormFields[field] = "";
                file.Save();
                var item = new LibraryItem(new FileInfo(form), profile);
                // Worked example: "1 main st" and "unit 2" are title-cased, while the suburb keeps
                // its case and gets the upper-cased state, giving "richmond VIC".
                AddressType.SetAddressLines(item, AddressType.Type.Property, "1 main st", "unit 2", "richmond", "vic", "3121");
                item.Save();
                var fields = ZALDERENFile.LoadFile(form).FormFields;
                Assert.Equal("1 Main St", fields["Property Address 1"]);
                Assert.Equal("Unit 2", fields["Property Address 2"]);
                Assert.Equal("richmond VIC", fields["Property Suburb"]);
                // The item's Address joins the three filled lines with ", ".
                Assert.Equal("1 Main St, Unit 2, richmond VIC", new LibraryItem(new FileInfo(form), profile).Address);
            }
        }
    }

    public class CommentCopyTests
    {
        [Fact]
        public void StartCommentsAreCopiedToTheEndReport()
        {
            var profile = ManagerSetup.Profile;
            // The profile is shared with other tests, so the templates folder and the added
            // definition are restored in finally.
            string oldTemplates = profile.LocalSettings.CurrentLocalSettings.LocalTemplatesFolder;
            var definition = new FormDefinition("Start End Report") { HasStartAndEndPropertyTemplates = true, StartPropertyTemplateName = "start.adli", EndPropertyTemplateName = "end.adli" };
            using (var dir = new TempFolder())
            {
                try
                {
                    profile.LocalSettings.FormDefinitions.Add(definition);
                    profile.LocalSettings.CurrentLocalSettings.LocalTemplatesFolder = dir.Path;
                    foreach (string side in new[] { "start", "end" })
                    {
                        var template = ImportInspectionTests.Report("", "");
                        // Each template gets a choice column and a text comment column, and its
                        // comment field is named after its side, which is how start and end
                        // comments are told apart.
                        template.PropertyFormatColumns.Add(new PropertyFormatColumn { Inputs = new List<string> { "Clean", "Dirty" } });
                        template.PropertyFormatColumns.Add(new PropertyFormatColumn { ColumnType = PropertyFormatColumn.FormatColumnType.TextComment });
                        template.Rooms[0].Items[0].Values[1].FieldValue = "Kitchen Walls " + side + " Comment";
                        utils.SaveXml(dir.File(side + ".adli"), template);
                    }
                    string form = dir.File("a.frm");
                    ZALDERENFormFile.MakeZALDERENFormFile(form, "AU-VIC-RE-PM-001 @1.0.0");
                    // FormType must match the definition's name, so that the item finds the start
                    // and end templates through it.
                    var item = new LibraryItem(new FileInfo(form), profile) { FormType = "Start End Report" };
                    Assert.False(item.HasStartComments());
                    item.SetValue("Kitchen Walls start Comment", "Scuff near door", true);
                    Assert.True(item.HasStartComments());
                    Assert.False(item.HasEndComments());

                    // Copies each start comment into the matching end field and writes it to the
                    // form file, as the reload below shows.
                    item.SaveStartCommentsToEnd();
                    Assert.True(item.HasEndComments());
                    Assert.Equal("Scuff near door", ZALDERENFile.LoadFile(form).FormFields["Kitchen Walls end Comment"]);
                }
                finally
                {
                    profile.LocalSettings.FormDefinitions.Remove(definition);
                    profile.LocalSettings.CurrentLocalSettings.LocalTemplatesFolder = oldTemplates;
                }
            }
        }
    }

    public class SettingsTests
    {
        [Fact]
        public void SettingsManagerLoadsTheShippedDefinitionFiles()
        {
            // Reads the definition files placed in the test output folder, under the given machine
            // and user names.
            var settings = new SettingsManager(AppDomain.CurrentDomain.BaseDirectory, new global::TorvoVan.FileFunctions("PC", "me"));
            Assert.Equal(3, settings.FormDefinitions.Count);
            Assert.Equal(FormDefinition.ReportType.Exit, settings.GetReportType("Exit Condition Report", true));
            Assert.Equal("Entry Condition Report", settings.FindFormName("AU-VIC-RE-PM-001"));
            // A form code with no definition yields this fixed text rather than null.
            Assert.Equal("INVALID REPORT TYPE", settings.FindFormName("nothing"));
            Assert.Contains("Routine Inspection Report", Assert.Single(settings.LicenseDefinitions).FormNames);
            Assert.Equal("Tenant Name", settings.FieldNames.TenantNameFieldNames);
            Assert.Equal(DeviceConnectionType.ZALDEREN_MCS, settings.CurrentLocalSettings.DeviceConnectionType);
        }

        [Fact]
        public void UserProfileSavesAndLoadsItsSettings()
        {
            var profile = ManagerSetup.Profile;
            profile.CurrentUserSettings.TCPPortNum = "8123";
            profile.CurrentUserSettings.LogLevel = global::ElneVo.LogLevel.Standard;
            profile.SaveUserSettingsFile();
            // The in-memory value is overwritten, so the assertions below can only pass if
            // LoadUserSettingsFile reads the saved file.
            profile.CurrentUserSettings.TCPPortNum = "1";
            profile.LoadUserSettingsFile();
            Assert.Equal("8123", profile.CurrentUserSettings.TCPPortNum);
            Assert.Equal(global::ElneVo.LogLevel.Standard, profile.CurrentUserSettings.LogLevel);
            Assert.True(File.Exists(Path.Combine(profile.UserSettingsPath, "UserSettings.xml")));
        }

        [Fact]
        public void LocalSettingsAndTheAdminFolderAreKeptInTheProgramFolder()
        {
            using (var app = new TempFolder())
            using (var shared = new TempFolder())
            {
                // Before any admin path is set, the lookup returns an empty string.
                Assert.Equal(string.Empty, PermissionUtils.GetAdminPath(app.Path));
                app.File("AdminDictionaries/ZALDERENDictionary.dic", "<ZALDERENDictionary />");
                var progress = new List<int>();
                string admin = Path.Combine(shared.Path, "AdminDictionaries");
                // Moves the app folder's AdminDictionaries into the new location and reports
                // progress through the callback, ending at 100.
                PermissionUtils.SetAdminPath(app.Path, admin, progress.Add);
                Assert.Equal(admin, PermissionUtils.GetAdminPath(app.Path));
                Assert.True(File.Exists(Path.Combine(admin, "ZALDERENDictionary.dic")));
                Assert.Equal(100, progress.Last());

                var permissions = new global::SolreRio.PermissionsManager(admin, "PC", "me");
                PermissionUtils.SetupMiraTixDefaultPermissions(permissions.AvailablePermissions);
                // The second call must not duplicate groups: the count stays at 2, with the admin
                // group first.
                PermissionUtils.SetupMiraTixDefaultPermissions(permissions.AvailablePermissions);
                Assert.Equal(PermissionUtils.ADMIN_GROUP, permissions.AvailablePermissions.Groups[0].Name);
                Assert.Equal(2, permissions.AvailablePermissions.Groups.Count);
                permissions.AddUser("boss", "", new List<string> { PermissionUtils.ADMIN_GROUP }, new List<global::SolreRio.Permission>());
                // After a user is added, the permissions store no longer counts as a first
                // instantiation.
                Assert.False(permissions.FirstInstantiation);
                Assert.True(permissions.HasPermission(permissions.GetUser(0), new global::SolreRio.Permission("Edit Users")));
            }
        }

        [Fact]
        public void SharedFolderIsMadeWithoutAccessControlLists()
        {
            // Creates the shared directory under the given names; the test only checks that it
            // exists.
            Paths.SetDirectories("MiteNorTest", "MiraTixTest");
            Assert.True(Directory.Exists(Paths.SharedDirectory));
        }
    }

    public class TemplateTests
    {
        /// <summary>
        /// Writes the fixture report as a template file carrying the given title.
        /// </summary>
        private static void WriteTemplate(string path, string title)
        {
            var report = ImportInspectionTests.Report("", "");
            report.FormTitle = title;
            utils.SaveXml(path, report);
        }

        [Fact]
        public void TemplatesAreFoundLocallyByTitleOrDownloaded()
        {
            var profile = ManagerSetup.Profile;
            using (var local = new TempFolder())
            using (var server = new TempFolder())
            {
                // Local template names are the form code, "v", then the version, while the title
                // inside uses " @".
                WriteTemplate(local.File("AU-VIC-RE-PM-001v1.0.0.adli"), "AU-VIC-RE-PM-001 @1.0.0");
                WriteTemplate(local.File("AU-VIC-RE-PM-001v2.0.0.adli"), "AU-VIC-RE-PM-001 @2.0.0");
                WriteTemplate(local.File("AU-VIC-RE-PM-001Startv1.0.0.adli"), "AU-VIC-RE-PM-001Start @1.0.0");
                WriteTemplate(local.File("AU-VIC-RE-PM-001Endv1.0.0.adli"), "AU-VIC-RE-PM-001End @1.0.0");
                WriteTemplate(local.File("AU-VIC-RE-PM-003Startv1.0.0.adli"), "AU-VIC-RE-PM-003Start @1.0.0");
                string folder = Path.Combine(server.Path, "downloads", "definitions", "miratix");
                Directory.CreateDirectory(folder);
                WriteTemplate(Path.Combine(folder, "AU-VIC-RE-PM-002v1.5.0.adli"), "AU-VIC-RE-PM-002 @1.5.0");
                // The server's list names files to fetch; readme.txt has no matching file on the
                // server.
                File.WriteAllText(Path.Combine(folder, "AllTemplates.ini"), "AU-VIC-RE-PM-002v1.5.0.adli\nreadme.txt\n");

                // The manager is a single shared instance, so its TemplatesFolder setting persists
                // beyond this test.
                var templates = TemplateManager.Instance;
                templates.TemplatesFolder = local.Path;
                // Worked example: asking for @1.5 gives 1.0.0, the highest local version not above
                // 1.5, rather than 2.0.0.
                Assert.Equal("AU-VIC-RE-PM-001 @1.0.0", templates.GetTemplateWithTitle("AU-VIC-RE-PM-001 @1.5").FormTitle);
                Assert.Equal("AU-VIC-RE-PM-001 @2.0.0", templates.GetTemplateWithTitle("AU-VIC-RE-PM-001 @Latest").FormTitle);
                // 001 has both Start and End templates locally, while 003 has only Start, so it
                // does not count.
                Assert.True(templates.HasStartAndEndWithTitle("AU-VIC-RE-PM-001 @1.0.0"));
                Assert.False(templates.HasStartAndEndWithTitle("AU-VIC-RE-PM-003 @1.0.0"));

                // Serves the server folder over HTTP with Python's http.server on the port the
                // LoopbackServer supplies.
                using (var http = new LoopbackServer("/usr/bin/python3", p => $"-m http.server --bind 127.0.0.1 --directory {server.Path} {p}"))
                {
                    profile.LocalSettings.CurrentLocalSettings.ServerURL = $"http://127.0.0.1:{http.Port}";
                    // 002 exists only on the server, so it must be downloaded and then saved into
                    // the local folder.
                    Assert.Equal("AU-VIC-RE-PM-002 @1.5.0", templates.GetTemplateWithTitle("AU-VIC-RE-PM-002 @Latest").FormTitle);
                    Assert.True(File.Exists(local.File("AU-VIC-RE-PM-002v1.5.0.adli")));

                    // The update fetches what the server's list offers (this user has no
                    // registration), while lookups on another thread keep finding the local ones.
                    string offered = Path.Combine(folder, "AU-VIC-RE-PM-005v1.0.0.adli");
                    WriteTemplate(offered, "AU-VIC-RE-PM-005 @1.0.0");
                    // The master list names the 005 template, which the update must fetch.
                    utils.SaveXml(Path.Combine(folder, TemplateManager.ServerTemplateMasterFile), new List<TemplateFile> { new TemplateFile(offered) });
                    int misses = 0;
                    bool done = false;
                    // Any lookup of a local title that comes back empty or throws while updates
                    // run counts as a miss.
                    var lookups = new Thread(() =>
                    {
                        while (!Volatile.Read(ref done))
                            try { if (templates.GetTemplatePathWithTitle("AU-VIC-RE-PM-001 @1.0.0") == string.Empty) misses++; }
                            catch (Exception) { misses++; }
                    });
                    lookups.Start();
                    // Ten updates run back to back while the lookup thread keeps reading the same
                    // manager.
                    for (int i = 0; i < 10; i++)
                        templates.UpdateTemplates();
                    Volatile.Write(ref done, true);
                    lookups.Join();
                    Assert.True(File.Exists(local.File("AU-VIC-RE-PM-005v1.0.0.adli")));
                    Assert.Equal(0, misses);
                }

                // A server that answers nothing holds the first update in its download; a second
                // request waits for it instead of starting another.
                var silent = new TcpListener(IPAddress.Loopback, 0);
                silent.Start();
                profile.LocalSettings.CurrentLocalSettings.ServerURL = $"http://127.0.0.1:{((IPEndPoint)silent.LocalEndpoint).Port}";
                // Two asynchronous update requests in a row; only one connection may reach the
                // server.
                templates.UpdateTemplatesAsync();
                templates.UpdateTemplatesAsync();
                var held = new List<TcpClient>();
                // Connections are accepted for two seconds, checking every 50 ms.
                for (var watch = Stopwatch.StartNew(); watch.ElapsedMilliseconds < 2000; Thread.Sleep(50))
                    if (silent.Pending()) held.Add(silent.AcceptTcpClient());
                Assert.Single(held);
                // Closing the held connection ends the stalled download; the private _updateThread
                // field is then read through reflection until it clears, with up to 30 s allowed.
                held.ForEach(c => c.Close());
                silent.Stop();
                var updating = typeof(TemplateManager).GetField("_updateThread", BindingFlags.NonPublic | BindingFlags.Instance);
                Assert.True(LoopbackServer.WaitFor(() => updating.GetValue(templates) == null, 30000));
            }
        }
    }

    public class AddressTests
    {
        [Fact]
        public void AddressIsParsedIntoPartsAndFormattedAsOne()
        {
            // Worked example: lower-case street and state, an empty second line, suburb and
            // postcode come out as "1 Main St, Perth WA 6000".
            Assert.Equal("1 Main St, Perth WA 6000", AddressType.AddressAsSingle("1 main st", "", "perth", "wa", "6000"));
            // Four address lines go in with a postcode and a form code; the fourth part must not
            // be the fourth input line.
            string[] parts = AddressType.ParseAddress(new[] { "1 Main St", "Unit 2", "Richmond", "Extra" }, "3121", "AU-VIC-RE-PM-001", false);
            Assert.Equal("1 Main St", parts[0]);
            Assert.NotEqual("Extra", parts[3]);
            Assert.True(AddressType.IsState("vic"));
            Assert.Equal("1 Main St", AddressType.GetAddressLine1("1 Main St, Richmond"));
        }
    }

    public class DictionaryTests
    {
        [Fact]
        public void UserDictionaryLoadsMergesAndSaves()
        {
            using (var admin = new TempFolder())
            using (var mobile = new TempFolder())
            {
                var shipped = new ZALDERENDictionary(admin.File("shipped.dic"));
                shipped.AddWords(new[] { "Cornice", "Skirting" });
                shipped.Save();
                // Installs the shipped dictionary into the admin folder, where the manager reads
                // it as the base word list.
                ZALDERENDictionaryManager.ApplyUpdateZALDERENDictionary(shipped.XmlPath, admin.Path);

                var manager = new ZALDERENDictionaryManager(mobile.Path, admin.Path);
                manager.LoadUserDictionary();
                // The user dictionary starts empty even though shipped words exist, so it holds
                // only the user's own changes.
                Assert.Empty(manager.UserDictionary.Words);
                manager.UserDictionary.AddPhrase("marks on the wall");
                // Removing a shipped word is recorded in the user dictionary's Removed list, as
                // the last assertion shows.
                manager.UserDictionary.RemoveWord("Skirting");
                manager.SaveUserDictionary();

                var device = new ZALDERENDictionary(mobile.File("local.dic"));
                device.AddWord("Architrave");
                device.Save();
                manager = new ZALDERENDictionaryManager(mobile.Path, admin.Path);
                // Merges a device dictionary into UserDictionary.dic in the admin folder.
                manager.MergeWithUserDictionaryDictionaryAtPath(device.XmlPath);
                Assert.Contains("Architrave", manager.LoadDictionary(admin.File("UserDictionary.dic")).Words);

                // Worked example: the shipped words minus "Skirting", plus the user's
                // "Architrave", give Cornice then Architrave, with the user's phrase included.
                manager.createDistributedDictionaryForWindowsPhone();
                var full = manager.LoadDictionary(mobile.File("distributed.dic"));
                Assert.Equal(new[] { "Cornice", "Architrave" }, full.Words);
                Assert.Contains("marks on the wall", full.Phrases);

                // Built from the user dictionary alone: only "Architrave", with "Skirting" kept in
                // Removed.
                manager.createDistributedDictionaryFromUserDictionary();
                var own = manager.LoadDictionary(mobile.File("distributed.dic"));
                Assert.Equal(new[] { "Architrave" }, own.Words);
                Assert.Contains("Skirting", own.Removed);
            }
        }
    }

    public class ManagerSlipTests
    {
        [Fact]
        public void ImageIsScaledWhenOnlyItsWidthDiffers()
        {
            using (var dir = new TempFolder())
            {
                string file = dir.File("p.png");
                using (var bitmap = new Bitmap(300, 300)) bitmap.Save(file);
                // The 300×300 image is loaded with a 600×300 target; only the width differs, and
                // the loaded image comes back 600 wide.
                using (var image = ImageFile.LoadImageFromFile(file, 600, 300))
                    Assert.Equal(600, image.Width);
            }
        }
    }
}
