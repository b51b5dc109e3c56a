using System.IO;
using MiraTix.CALTETIA.Common;
using TorvoVan;

namespace MiraTix.Manager
{
    /// <summary>
    /// The user's dictionary of words and phrases (UserDictionary.dic in the admin folder) beside
    /// the shipped dictionary (ZALDERENDictionary.dic), and the dictionary sent to the device
    /// (distributed.dic in the mobile inspections folder).
    /// </summary>
    public class ZALDERENDictionaryManager
    {
        public const string USER_DICTIONARY_FILE = "UserDictionary.dic";
        public const string ZALDEREN_DICTIONARY_FILE = "ZALDERENDictionary.dic";
        public const string DISTRIBUTED_DICTIONARY_FILE = "distributed.dic";

        private readonly string _mobilePath;
        private readonly string _adminPath;

        public ZALDERENDictionaryManager(string mobilePath, string adminPath)
        {
            _mobilePath = mobilePath;
            _adminPath = adminPath;
            UserDictionary = new ZALDERENDictionary(Path.Combine(_adminPath, USER_DICTIONARY_FILE));
        }

        public ZALDERENDictionary UserDictionary { get; private set; }

        public void LoadUserDictionary()
        {
            UserDictionary = LoadDictionary(Path.Combine(_adminPath, USER_DICTIONARY_FILE));
        }

        /// <summary>
        /// A missing or empty file gives an empty dictionary that saves to path.
        /// </summary>
        public ZALDERENDictionary LoadDictionary(string path)
        {
            ZALDERENDictionary dictionary = File.Exists(path) ? utils.LoadXml<ZALDERENDictionary>(path) : null;
            dictionary = dictionary ?? new ZALDERENDictionary();
            dictionary.XmlPath = path;
            return dictionary;
        }

        public void SaveUserDictionary()
        {
            UserDictionary.Save();
        }

        /// <summary>
        /// Takes the words, phrases and removals of the dictionary at path into the user's
        /// dictionary and saves it when that changed it.
        /// </summary>
        public void MergeWithUserDictionaryDictionaryAtPath(string path)
        {
            LoadUserDictionary();
            if (File.Exists(path))
            {
                UserDictionary.MergeWithDictionary(LoadDictionary(path), true);
            }
        }

        /// <summary>The user's own entries and removals, for a device that holds the full dictionary.</summary>
        public void createDistributedDictionaryFromUserDictionary()
        {
            ZALDERENDictionary distributed = LoadDictionary(DistributedPath);
            distributed.ResetDictionary();
            distributed.MergeWithDictionary(UserDictionary, false);
            distributed.Save();
        }

        /// <summary>The shipped dictionary with the user's entries, less the user's removals.</summary>
        public void createDistributedDictionaryForWindowsPhone()
        {
            ZALDERENDictionary distributed = LoadDictionary(Path.Combine(_adminPath, ZALDEREN_DICTIONARY_FILE));
            distributed.XmlPath = DistributedPath;
            distributed.MergeWithDictionary(UserDictionary, false);
            distributed.Save();
        }

        /// <summary>
        /// Copies the shipped dictionary into the admin folder when it differs from the one there.
        /// </summary>
        public static void ApplyUpdateZALDERENDictionary(string shippedDictionaryPath, string adminPath)
        {
            if (!File.Exists(shippedDictionaryPath) || string.IsNullOrWhiteSpace(adminPath))
            {
                return;
            }
            Directory.CreateDirectory(adminPath);
            IOWrapper.CopyFileIfDifferent(shippedDictionaryPath, Path.Combine(adminPath, ZALDEREN_DICTIONARY_FILE));
        }

        private string DistributedPath
        {
            get { return Path.Combine(_mobilePath, DISTRIBUTED_DICTIONARY_FILE); }
        }
    }
}
