/*
 * Defines the installation's settings record and reads and writes it as XML in a given folder.
 * LoadLocalSettingsFile returns a fresh default object when the file is absent; otherwise it
 * deserialises the file while holding the lock taken through the supplied FileFunctions.
 * SaveLocalSettingsFile overwrites the file under the same lock. Both methods release the lock in
 * a finally block, so a failed read or write still unlocks the file and the exception reaches the
 * caller. Nothing is cached between calls: callers load, change properties and save again.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using TorvoVan;

namespace MiraTix.Common
{
    /// <summary>
    /// How the desktop reaches the handheld device.
    /// </summary>
    public enum DeviceConnectionType
    {
        ZALDEREN_MCS,
        ActiveSync,
        TCP,
        USB,
        uSBTcpConnection,
        wifiTcpConnection
    }

    /// <summary>
    /// Settings of this installation, kept as LocalSettings.xml in the program folder.
    /// </summary>
    [XmlRoot("LocalSettings")]
    public class LocalSettings
    {
        /// <summary>
        /// XmlSerializer runs this constructor before setting the elements it finds, so any string
        /// element absent from the file stays empty rather than null. TerminalServer defaults to
        /// false, and DeviceConnectionType defaults to ZALDEREN_MCS, its first member.
        /// </summary>
        public LocalSettings()
        {
            LocalInspectionsFolder = string.Empty;
            LocalTemplatesFolder = string.Empty;
            LastUsername = string.Empty;
            ServerURL = string.Empty;
            ServerUpdateFolder = string.Empty;
            AdminPath = string.Empty;
        }

        public string LocalInspectionsFolder { get; set; }
        public string LocalTemplatesFolder { get; set; }
        public string LastUsername { get; set; }
        public string ServerURL { get; set; }
        public string ServerUpdateFolder { get; set; }
        public bool TerminalServer { get; set; }
        /// <summary>
        /// XmlSerializer writes the enum member's name, so renaming a DeviceConnectionType member
        /// stops existing files from deserialising.
        /// </summary>
        public DeviceConnectionType DeviceConnectionType { get; set; }

        /// <summary>
        /// The shared folder of users, permissions and dictionaries; empty until it is set up.
        /// </summary>
        public string AdminPath { get; set; }
    }

    public static class SettingsUtils
    {
        public const string LOCAL_SETTINGS_FILE = "LocalSettings.xml";

        /// <summary>
        /// A missing file gives default settings.
        /// </summary>
        public static LocalSettings LoadLocalSettingsFile(FileFunctions fileFunctions, string appPath)
        {
            string file = Path.Combine(appPath, LOCAL_SETTINGS_FILE);
            // A missing file is neither locked nor created here; the caller gets defaults until
            // something saves.
            if (!File.Exists(file))
            {
                return new LocalSettings();
            }
            // The lock is taken before the file is opened and released in the finally block, even
            // when deserialisation throws.
            fileFunctions.LockFile(file);
            try
            {
                using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read))
                {
                    return (LocalSettings)new XmlSerializer(typeof(LocalSettings)).Deserialize(stream);
                }
            }
            finally
            {
                fileFunctions.UnlockFile(file);
            }
        }

        public static void SaveLocalSettingsFile(LocalSettings settings, FileFunctions fileFunctions, string appPath)
        {
            string file = Path.Combine(appPath, LOCAL_SETTINGS_FILE);
            fileFunctions.LockFile(file);
            try
            {
                // FileMode.Create truncates an existing file, so a shorter document leaves no
                // trailing bytes from the previous one.
                using (FileStream stream = new FileStream(file, FileMode.Create))
                {
                    // A null settings object writes a default record instead of failing.
                    new XmlSerializer(typeof(LocalSettings)).Serialize(stream, settings ?? new LocalSettings());
                }
            }
            finally
            {
                fileFunctions.UnlockFile(file);
            }
        }
    }
}
