/*
 * Exercises the form-file classes by round trip. A plain form file is made, loaded through
 * ZALDERENFile.LoadFile, edited, saved and reloaded. The same form is then wrapped as an
 * attachment file and converted into a container, and titles, field values and attachment headers
 * must come back unchanged. The info section's text form must parse back into its fields, and the
 * registration and system ini files must keep values that contain '='. Each file test works inside
 * a TempFolder that is disposed when its using block ends.
 */
using System.IO;
using System.Linq;
using System.Text;
using BrateNia;
using Xunit;

namespace MiraTix.Tests.BrateNia
{
    public class FormFileTests
    {
        /// <summary>
        /// Known bytes written as the test image's content; the attachment tests compare stored
        /// data byte for byte against this array.
        /// </summary>
        private static readonly byte[] Png = { 137, 80, 78, 71, 13, 10, 26, 10, 0, 255, 255, 255, 255, 255, 255, 1, 2 };

        [Fact]
        public void EmptyFormFileGetsTitleAndFieldsAndReloads()
        {
            using (var dir = new TempFolder())
            {
                string path = dir.File("entry.frm");
                ZALDERENFormFile.MakeZALDERENFormFile(path, "Entry Report");
                // The file is decoded as ISO-8859-1, which maps each byte to one character, so the
                // header line and its CRLF can be matched as text.
                Assert.StartsWith("ZALDERENForm File\r\n", Encoding.GetEncoding("ISO8859-1").GetString(File.ReadAllBytes(path)));
                Assert.Equal("Entry Report", ZALDERENFile.GetFormTitle(path));

                // LoadFile returns the base type, so this cast succeeds only if the loader
                // recognised a plain form file from the header written above.
                var form = (ZALDERENFormFile)ZALDERENFile.LoadFile(path);
                // A plain form file reports no attachment support, which is why the next test
                // wraps it in ZALDERENAttachmentFile before adding images.
                Assert.False(form.SupportsAttachments());
                form.FormTitle = "Exit Report";
                form.FormFields["Address"] = "1 Main St";
                // A value that itself holds " = " checks that the saved key/value layout is not
                // split at a later '=' on reload.
                form.FormFields["Note"] = "a = b";
                form.Save();

                // No attachments were added, so the reload must still come back as the plain form
                // type and not as an attachment file.
                var loaded = ZALDERENFile.LoadFile(path);
                Assert.IsType<ZALDERENFormFile>(loaded);
                Assert.Equal("Exit Report", loaded.FormTitle);
                Assert.Equal("1 Main St", loaded.FormFields["Address"]);
                Assert.Equal("a = b", loaded.FormFields["Note"]);
            }
        }

        [Fact]
        public void FormWithAnImageBecomesAnAttachmentFileAndReloads()
        {
            using (var dir = new TempFolder())
            {
                string path = dir.File("entry.frm"), image = dir.File("photo.png");
                File.WriteAllBytes(image, Png);
                ZALDERENFormFile.MakeZALDERENFormFile(path, "Entry Report");
                // The attachment file is built from the loaded form, so it carries that form's
                // title and fields into the save below.
                var attachmentFile = new ZALDERENAttachmentFile((ZALDERENFormFile)ZALDERENFile.LoadFile(path));
                attachmentFile.FormFields["Kitchen"] = "Clean";
                // This overload takes a path, reads that file from disk and reports success as a
                // bool.
                Assert.True(attachmentFile.AddAttachment(image, "KitchenPhoto"));
                // The signature header goes straight into the list, bypassing AddAttachment, with
                // an empty Filename and three data bytes.
                attachmentFile.Attachments.Add(new ZALDERENFileAttachmentHeader { TypeOfAttachment = ZALDERENFileAttachmentHeader.AttachmentType.Signature, AssociatedField = "TenantSig", Filename = "", Attachment = new ZALDERENFileImageAttachment { Data = new byte[] { 1, 2, 3 } } });
                attachmentFile.Save();

                // After saving with attachments, LoadFile must now pick the attachment type for
                // the same path.
                var loaded = Assert.IsType<ZALDERENAttachmentFile>(ZALDERENFile.LoadFile(path));
                Assert.Equal("Entry Report", loaded.FormTitle);
                Assert.Equal("Clean", loaded.FormFields["Kitchen"]);
                var photo = loaded.Attachments.Single(a => a.TypeOfAttachment == ZALDERENFileAttachmentHeader.AttachmentType.Image);
                Assert.Equal("KitchenPhoto", photo.AssociatedField);
                // In this format the image's Filename keeps the full source path; the container
                // test below keeps only the name.
                Assert.Equal(image, photo.Filename);
                Assert.Equal(Png, photo.Attachment.Data);
                var signature = loaded.Attachments.Single(a => a.TypeOfAttachment == ZALDERENFileAttachmentHeader.AttachmentType.Signature);
                Assert.Equal("TenantSig", signature.AssociatedField);
                Assert.Equal(new byte[] { 1, 2, 3 }, signature.Attachment.Data);
                // The count is held as a string, and with the image added through AddAttachment
                // and the signature added to the list directly, it reads "1".
                Assert.Equal("1", loaded.Info.TotalNumberofAttachments);
            }
        }

        [Fact]
        public void FormConvertsToAContainerAndReloads()
        {
            using (var dir = new TempFolder())
            {
                string path = dir.File("entry.frm"), image = dir.File("photo.png");
                File.WriteAllBytes(image, Png);
                ZALDERENFormFile.MakeZALDERENFormFile(path, "Entry Report");
                var form = ZALDERENFile.LoadFile(path);
                form.FormFields["Address"] = "12 Rue Öst";
                // The container is built from the loaded form, so the address set just above is
                // carried into it.
                var container = ZALDERENContainerFile.ConvertFromIADLFile(form);
                container.FilePath = dir.File("entry.frmx");
                Assert.True(container.AddAttachment(image, "Front"));
                container.Info.FormName = "Entry";
                // Pointing the path into a folder that does not exist makes Save throw some
                // IOException subtype rather than create the folder; the path is then restored and
                // the save repeated.
                container.FilePath = Path.Combine(dir.Path, "missing", "entry.frmx");
                Assert.ThrowsAny<IOException>(() => container.Save());
                container.FilePath = dir.File("entry.frmx");
                container.Save();

                // GetFormTitle on a container gives Info.FormName ("Entry"), while the loaded
                // container still reports FormTitle "Entry Report".
                Assert.Equal("Entry", ZALDERENFile.GetFormTitle(container.FilePath));
                // The container is disposable, so the reloaded one is released when this using
                // block ends.
                using (var loaded = (ZALDERENContainerFile)ZALDERENFile.LoadFile(container.FilePath))
                {
                    Assert.Equal("Entry Report", loaded.FormTitle);
                    // The non-ASCII "Ö" checks that field text survives the container's save and
                    // load.
                    Assert.Equal("12 Rue Öst", loaded.FormFields["Address"]);
                    var photo = Assert.Single(loaded.Attachments);
                    // The container stores only the file name, and keeps the source folder and
                    // name in separate header fields.
                    Assert.Equal("photo.png", photo.Filename);
                    Assert.Equal("Front", photo.AssociatedField);
                    Assert.Equal(dir.Path, photo.OriginalDirectory);
                    Assert.Equal("photo.png", photo.OriginalFileName);
                }
            }
        }

        [Fact]
        public void InfoSectionWrittenHereReadsBack()
        {
            var info = new ZALDERENFileInfo { FormName = "Entry", FormVersion = "2" };
            var read = new ZALDERENFileInfo();
            // SummariseFileInfo's text is the input LoadFileInfoWithString parses, so a fresh info
            // object takes on the same values.
            read.LoadFileInfoWithString(info.SummariseFileInfo());
            Assert.Equal("Entry", read.FormName);
            Assert.Equal("2", read.FormVersion);
        }

        [Fact]
        public void AttachmentWithEmptyDescriptionSurvivesReload()
        {
            using (var dir = new TempFolder())
            {
                string path = dir.File("a.frm"), image = dir.File("p.png");
                File.WriteAllBytes(image, Png);
                ZALDERENFormFile.MakeZALDERENFormFile(path, "T");
                var file = new ZALDERENAttachmentFile((ZALDERENFormFile)ZALDERENFile.LoadFile(path));
                // This overload takes a ready header; the first entry has an empty Description, to
                // check that an empty value does not shift the entries read after it.
                file.AddAttachment(new ZALDERENFileAttachmentHeader { Filename = "p1.png", Description = "", AssociatedField = "F1", Attachment = new ZALDERENFileImageAttachment { Data = Png } });
                file.AddAttachment(new ZALDERENFileAttachmentHeader { Filename = "p2.png", Description = "Side", AssociatedField = "F2", Attachment = new ZALDERENFileImageAttachment { Data = Png } });
                file.Save();
                var loaded = (ZALDERENAttachmentFile)ZALDERENFile.LoadFile(path);
                // Attachments must reload in the order they were added.
                Assert.Equal(new[] { "F1", "F2" }, loaded.Attachments.Select(a => a.AssociatedField));
                Assert.Equal("", loaded.Attachments[0].Description);

                // The reloaded attachment file is converted further into a container, so both
                // formats are checked with the same two entries.
                var container = ZALDERENContainerFile.ConvertFromIADLFile(loaded);
                container.FilePath = dir.File("a.frmx");
                container.Save();
                // The container is reopened through its own constructor rather than through
                // LoadFile.
                using (var reloaded = new ZALDERENContainerFile(container.FilePath))
                    Assert.Equal(new[] { "F1", "F2" }, reloaded.Attachments.Select(a => a.AssociatedField));
            }
        }
    }

    public class SettingsFileTests
    {
        [Fact]
        public void RegistrationFileKeepsValuesHoldingEquals()
        {
            using (var dir = new TempFolder())
            {
                // The two-argument File call creates the ini with this text: two sections, a value
                // holding " = " and a key containing '#'.
                string path = dir.File("ZALDERENForms.ini", "[REGISTRATION]\r\nNAME = Smith = Jones\r\nCLIENT # = 42\r\n[FILE LOCATIONS]\r\nFORMS FOLDER = C:\\Forms\r\n");
                var file = new RegistrationFile(path);
                // Only the first '=' on a line separates key from value, so "Smith = Jones" stays
                // whole.
                Assert.Equal("Smith = Jones", file.RegistrationData["NAME"]);
                file.RegistrationData["CLIENT #"] = "43";
                file.Save();
                var reloaded = new RegistrationFile(path);
                Assert.Equal("43", reloaded.RegistrationData["CLIENT #"]);
                // Saving the registration section must leave the other section's entries in place.
                Assert.Equal(@"C:\Forms", reloaded.FileLocationData["FORMS FOLDER"]);
            }
        }

        [Fact]
        public void SystemFileGivesTheDataFolderAndKeepsValuesHoldingEquals()
        {
            // FormsInstall sets up an install folder whose data folder Utils must report, and
            // disposes it at the end.
            using (var install = new MiraTix.Tests.ZenriTo.FormsInstall())
            {
                Assert.Equal(install.DataFolder, Utils.GetDataFolderPath());
                var file = Utils.GetZALDERENSystemFile();
                file.FileData["Printer"] = "a=b";
                file.Save();
                // The system file is saved as ZALDERENSystem.ini in the install folder and is read
                // back here through a fresh SystemFile.
                Assert.Equal("a=b", new SystemFile(Path.Combine(install.Install.Path, "ZALDERENSystem.ini")).FileData["Printer"]);
            }
        }
    }
}
