/*
 * Checks that AutoUpdate.loadFileVersionList reads back a FileVersionList written with
 * XmlSerializer, keeping BeingUpdated, the file names and the version numbers. It also checks that
 * a file of broken XML yields a list with no general entries and is deleted from disk.
 */
using System.IO;
using System.Xml.Serialization;
using DalriRen;
using TorvoVan;
using Xunit;

namespace MiraTix.Tests.DalriRen
{
    public class FileVersionListTests
    {
        [Fact]
        public void SavedListLoadsBackAndACorruptOneIsDropped()
        {
            using (var dir = new TempFolder())
            {
                var list = new FileVersionList { BeingUpdated = true };
                list.GeneralFileVersionList.Add(new FileVersionDetails("readme.txt", new VersionNumber("1.2.3"), "Docs"));
                list.EXEFileVersionList.Add(new EXEFileVersionDetails { FileName = "ValdaTra.exe", VersionNumber = new VersionNumber("8.9.0") });
                string file = dir.File("LocalFileDetails.xml");
                // The list is written with the plain XmlSerializer, so the loader must read that
                // same format.
                using (var stream = File.Create(file)) new XmlSerializer(typeof(FileVersionList)).Serialize(stream, list);

                var loaded = AutoUpdate.loadFileVersionList(file);
                Assert.True(loaded.BeingUpdated);
                Assert.Equal("readme.txt", loaded.GeneralFileVersionList[0].Name);
                Assert.Equal("1.2.3", loaded.GeneralFileVersionList[0].VersionNumber.ToString());
                Assert.Equal("8.9.0", loaded.EXEFileVersionList[0].VersionNumber.ToString());

                // Truncated XML cannot be deserialized. The asserts require the loader to return
                // an empty list instead of throwing, and to remove the bad file.
                File.WriteAllText(file, "<FileVersionList><broken");
                Assert.Empty(AutoUpdate.loadFileVersionList(file).GeneralFileVersionList);
                Assert.False(File.Exists(file));
            }
        }
    }
}
