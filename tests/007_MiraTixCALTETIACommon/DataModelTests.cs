/*
 * Round-trips two data types through XML files in a temporary folder. A Property with one room is
 * saved with utils.SaveXml and read back both from the file and from its text. A
 * ZALDERENDictionary is edited, saved, reloaded with utils.LoadXml and reset, with checks on its
 * word, phrase and removed lists and on its HasChanged flag.
 */
using System.Collections.Generic;
using MiraTix.CALTETIA.Common;
using Xunit;

namespace MiraTix.Tests.CALTETIACommon
{
    public class DataModelTests
    {
        [Fact]
        public void PropertyReportSavesAndLoadsAsXml()
        {
            using (var dir = new TempFolder())
            {
                var rooms = new List<Room> { new Room { Name = "Kitchen" } };
                // Only the address, report type and rooms are checked after loading; the other
                // arguments just satisfy the constructor.
                var property = new Property(new List<PropertyFormatColumn>(), "P1", "1 Main St", "3000", "Entry", "", "01/02/2026", "Good", "dict.dic",
                    new Person(), new Person(), rooms, new List<Comment>(), new List<MeterReading>(), "Entry Report");
                string file = dir.File("report.xml");
                utils.SaveXml(file, property);

                var loaded = Property.LoadPropertyFromXmlFile(file);
                Assert.Equal("1 Main St", loaded.Address.Value);
                Assert.Equal("Entry", loaded.ReportType);
                Assert.Equal("Kitchen", Assert.Single(loaded.Rooms).Name);
                Assert.Equal("1 Main St", Property.LoadPropertyFromXmlContent(System.IO.File.ReadAllText(file)).Address.Value);
            }
        }

        [Fact]
        public void UserDictionaryAddsRemovesResetsAndSaves()
        {
            using (var dir = new TempFolder())
            {
                var dictionary = new ZALDERENDictionary(dir.File("user.dic"));
                // Stored trimmed, and the lower-case "cornice" that follows is not added again, so
                // Words ends up holding only "Cornice".
                dictionary.AddWord(" Cornice ");
                dictionary.AddWord("cornice");
                dictionary.AddPhrase("tiled floor");
                dictionary.AddPhrase("marks on the wall");
                // RemoveWord also removes phrases: "tiled floor" leaves Phrases and is listed in
                // Removed.
                dictionary.RemoveWord("tiled floor");
                Assert.Equal(new[] { "Cornice" }, dictionary.Words);
                Assert.Equal(new[] { "marks on the wall" }, dictionary.Phrases);
                Assert.Contains("tiled floor", dictionary.Removed);
                dictionary.Save();
                // Save clears HasChanged, and ResetDictionary below sets it again.
                Assert.False(dictionary.HasChanged);

                var loaded = utils.LoadXml<ZALDERENDictionary>(dictionary.XmlPath);
                Assert.Equal(dictionary.Words, loaded.Words);
                Assert.Equal(dictionary.Removed, loaded.Removed);

                loaded.ResetDictionary();
                Assert.True(loaded.HasChanged);
                Assert.Empty(loaded.Words);
            }
        }
    }
}
