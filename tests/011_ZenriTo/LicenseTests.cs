/*
 * Tests the licence check against a registry value that FormsInstall points at a temporary install
 * folder. That folder's ini file names a data folder on its first line, and the registration file
 * is looked for there. With no registration file, no licence comes back. With a file whose
 * registration code does not match, one licence is returned as not valid, still carrying its
 * client number and forms folder, and Registration.CheckRego rejects the file.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using Xunit;
using ZenriTo;

namespace MiraTix.Tests.ZenriTo
{
    /// <summary>Points the forms program's install folder (registry) at a temporary folder.</summary>
    public sealed class FormsInstall : System.IDisposable
    {
        public const string Key = @"Software\Wow6432Node\ZALDEREN Software\ZALDERENForms";
        /// <summary>
        /// The value found before the test, or null when there was none, so that Dispose can
        /// restore it or delete it.
        /// </summary>
        private readonly object _previous;
        public TempFolder Install { get; } = new TempFolder();
        public string DataFolder { get; }

        public FormsInstall()
        {
            DataFolder = Path.Combine(Install.Path, "data");
            Directory.CreateDirectory(DataFolder);
            File.WriteAllText(Path.Combine(Install.Path, "ZALDERENSystem.ini"), DataFolder + "\r\nVersion = 9.0\r\n");
            // CreateSubKey opens the key, creating it if absent; writing under LocalMachine needs
            // administrator rights.
            using (var key = Registry.LocalMachine.CreateSubKey(Key))
            {
                _previous = key.GetValue("Install Folder");
                key.SetValue("Install Folder", Install.Path);
            }
        }

        public void Dispose()
        {
            using (var key = Registry.LocalMachine.CreateSubKey(Key))
            {
                // Passing false means no exception is thrown if the value is already gone.
                if (_previous == null) key.DeleteValue("Install Folder", false);
                else key.SetValue("Install Folder", _previous);
            }
            // The folder is removed only after the registry has been restored.
            Install.Dispose();
        }
    }

    public class LicenseTests
    {
        /// <summary>
        /// One package whose code and state match PACKAGES USED and STATE in the registration text.
        /// </summary>
        private static readonly List<LicenseDefinition> Packages = new List<LicenseDefinition>
        {
            new LicenseDefinition("Residential") { Code = "RES", State = "VIC" }
        };

        /// <summary>
        /// Every field is filled, so the registration code is what makes it invalid; CLIENT # and
        /// FORMS FOLDER are read back by the test.
        /// </summary>
        internal const string RegistrationWithWrongCode =
            "[REGISTRATION]\r\nUSER CODE = 1234\r\nNAME = Test Agency\r\nTRADING NAME = Test Trading\r\nADD1 = 1 Main St\r\n" +
            "POSTAL ADD1 = PO Box 1\r\nUSER TYPE = Full\r\nEXPIRY DATE = 01/01/2099\r\nPACKAGES USED = RES\r\nSTATE = VIC\r\n" +
            "CLIENT # = 42\r\nREGISTRATION CODE = ABCDEFGHIJKLMNOPQRSTUVWXYZ2345\r\n[FILE LOCATIONS]\r\nFORMS FOLDER = C:\\Forms\r\n";

        [Fact]
        public void NoRegistrationFileGivesNoLicence()
        {
            using (new FormsInstall())
            {
                string formsFolder = null;
                var paths = new List<string>();
                Assert.Empty(License.CheckForCurrentMiraTixLicense(Packages, ref formsFolder, ref paths));
            }
        }

        [Fact]
        public void RegistrationWhoseCodeDoesNotMatchIsNotValid()
        {
            using (var install = new FormsInstall())
            {
                string file = Path.Combine(install.DataFolder, "ZALDERENForms.ini");
                File.WriteAllText(file, RegistrationWithWrongCode);
                string formsFolder = null;
                var paths = new List<string>();
                var licence = Assert.Single(License.CheckForCurrentMiraTixLicense(Packages, ref formsFolder, ref paths));
                Assert.False(licence.IsValidLicense);
                Assert.False(licence.AreRegoDetailsValid);
                Assert.Equal("42", licence.ClientNum);
                // The ref argument is filled from the FORMS FOLDER entry of the registration file.
                Assert.Equal(@"C:\Forms", formsFolder);
                Assert.False(Registration.CheckRego(file));
            }
        }
    }
}
