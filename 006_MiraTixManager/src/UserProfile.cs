#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using TorvoVan;
using MiraTix.CALTETIA.Common;
using ZenriTo;
using SolreRio;
using EldeZa;

#endregion

namespace MiraTix.Manager
{
    /// <summary>
    /// Single shared profile for the signed-in user; it is created once by SetSingletonInstance and
    /// refreshed in place when a different user logs in.
    /// </summary>
    public sealed class UserProfile : User
    {
        /// <summary>
        /// Volatile so the unlocked first check in SetSingletonInstance sees a fully assigned
        /// instance from another thread.
        /// </summary>
        private static volatile UserProfile _UserProfileInstance;
        private static readonly Object syncRoot = new Object();

        private const string USER_SETTINGS_FILE = "UserSettings.xml";
        private const string USER_EMAIL_CONTACTS_FILE = "Contacts.xml";
        private const string DEBUG_LOGGING_FILE = "Debug_Logging.xml";

        private SettingsManager m_SettingsManager;
        private UserSettings m_UserSettings;
        private UserEmailContacts m_UserEmailContacts;
        private List<LicenseDefinition> m_ValidLicenses;
        private FileFunctions m_FileFunctions;
        private string m_AppStartupPath;
        private string m_MachineName;

        /// <summary>
        /// Provides access to the single instance of this class.
        /// </summary>
        public static UserProfile SingletonInstance
        {
            get { return _UserProfileInstance; }
        }

        /// <summary>
        /// Initialises the singleton instance.
        /// </summary>
        /// <param name="pUser">The user.</param>
        private UserProfile(User pUser, string pAppStartupPath, string pMachineName)
        {
            InitializeUserDetails(pUser);
            m_AppStartupPath = pAppStartupPath;
            m_MachineName = pMachineName;

            // Settings load before contacts, and both need UserSettingsPath, which
            // InitializeUserDetails has just set.
            LoadUserSettingsFile();
            LoadUserContactsFile();
        }

        [Obsolete("Please use SetSingletonInstance")]
        public static UserProfile setSingletonInstance(User user, string appStartupPath, string machineName)
        {
            return SetSingletonInstance(user, appStartupPath, machineName);
        }

        /// <summary>
        /// The first call builds the profile under a double-checked lock. A later call with a
        /// different Username copies that user's details over and reloads both files. With the same
        /// Username it returns the existing instance unchanged.
        /// </summary>
        public static UserProfile SetSingletonInstance(User user, string appStartupPath, string machineName)
        {
            if (_UserProfileInstance == null)
            {
                lock (syncRoot)
                {
                    if (_UserProfileInstance == null)
                    {
                        _UserProfileInstance = new UserProfile(user, appStartupPath, machineName);
                    }
                }
            }//If it HAS been previously instantiated, but a new user is currently logging in, reinitialise the user details and reload their files
            else if (_UserProfileInstance.Username != user.Username)
            {
                // ZALDERENSyncAlias and IsAutoCreated are copied on this path too, so they take
                // the values of the new user.
                _UserProfileInstance.ExtraPermissions = user.ExtraPermissions;
                _UserProfileInstance.GroupAssociations = user.GroupAssociations;
                _UserProfileInstance.LoggedIn = user.LoggedIn;
                _UserProfileInstance.Password = user.Password;
                _UserProfileInstance.Username = user.Username;
                _UserProfileInstance.UserID = user.UserID;
                _UserProfileInstance.UserSettingsPath = user.UserSettingsPath;
                _UserProfileInstance.ZALDERENSyncAlias = user.ZALDERENSyncAlias;
                _UserProfileInstance.IsAutoCreated = user.IsAutoCreated;

                _UserProfileInstance.LoadUserSettingsFile();
                _UserProfileInstance.LoadUserContactsFile();
            }

            return _UserProfileInstance;
        }

        /// <summary>
        /// Initialises the user's details.
        /// </summary>
        /// <param name="pUser"></param>
        private void InitializeUserDetails(User pUser)
        {
            this.ExtraPermissions = pUser.ExtraPermissions;
            this.GroupAssociations = pUser.GroupAssociations;
            this.LoggedIn = pUser.LoggedIn;
            this.Password = pUser.Password;
            this.Username = pUser.Username;
            this.UserID = pUser.UserID;
            this.UserSettingsPath = pUser.UserSettingsPath;
            this.ZALDERENSyncAlias = pUser.ZALDERENSyncAlias;
            this.IsAutoCreated = pUser.IsAutoCreated; 
        }

        public SettingsManager LocalSettings
        {
            get { return m_SettingsManager; }
            set { m_SettingsManager = value; }
        }

        public UserSettings CurrentUserSettings
        {
            get { return m_UserSettings; }
            set { m_UserSettings = value; }
        }

        public UserEmailContacts CurrentUserEmailContacts
        {
            get { return m_UserEmailContacts; }
            set { m_UserEmailContacts = value; }
        }

        public List<LicenseDefinition> ValidLicenses
        {
            get { return m_ValidLicenses; }
            set { m_ValidLicenses = value; }
        }

        public FileFunctions FileUtils
        {
            get { return m_FileFunctions; }
            set { m_FileFunctions = value; }
        }

        public string AppStartupPath
        {
            get { return m_AppStartupPath; }
            set { m_AppStartupPath = value; }
        }

        public string MachineName
        {
            get { return m_MachineName; }
            set { m_MachineName = value; }
        }

        public string AdminPath { get; set; }
        public LicenseDetails CurrentRego { get; private set; }
        public List<LicenseDetails> MiraTixRegos { get; set; }

        /// <summary>
        /// An empty or missing registration list, or an index outside 0..Count-1, leaves the
        /// current registration unchanged.
        /// </summary>
        public void ChangeCurrentRego(int regoIndex)
        {
            if (MiraTixRegos == null || MiraTixRegos.Count == 0)
            {
                return;
            }

            if (regoIndex < 0 ||
                regoIndex >= MiraTixRegos.Count)
            {
                return;
            }

            ChangeCurrentRego(MiraTixRegos[regoIndex]);
        }

        /// <summary>
        /// CurrentUserSettings must already be loaded, because the client number is stored there
        /// for the next login.
        /// </summary>
        public void ChangeCurrentRego(LicenseDetails rego)
        {
            CurrentRego = rego;
            // The valid licences are replaced by the packages of the chosen registration.
            m_ValidLicenses = rego.Packages;

            //Attempts to update the last registration that has been used, so that next time we log in that will be the chosen registration
            CurrentUserSettings.LastRegoUsed = rego.ClientNum;
        }

        /// <summary>
        /// Attempts to load the user settings file.
        /// </summary>
        public void LoadUserSettingsFile()
        {
            // A file of 1,000,000 bytes or more is treated as missing, and it is then replaced by
            // the default settings.
            var file = new FileInfo(Path.Combine(UserSettingsPath, USER_SETTINGS_FILE));
            //0 is an empty file. Should not be less than zero though!
            if (file.Exists && file.Length < 1000000)
            {
                try
                {
                    // WE NEED TO CHECK THE FILE TO SEE IF IT'S ENCRYPTED OR NOT
                    #region Function to read contents of the possibly unencrypted file and encrypt it.
                    var tempStr = string.Empty;

                    // Read file using StreamReader. This avoids locking the file for reading, 
                    // yet allows sharing the file with concurrent readers.
                    // We create this with the ISO8859-1 encoding to get a 1 byte to 1 char transcription.
                    // This prevents the .NET runtime from performing a transcription and (possibly) corrupting the
                    // encrypted bytes.
                    var enc = System.Text.Encoding.GetEncoding("ISO8859-1");
                    // The first line is the plain header that SaveUserSettingsFile writes, so it
                    // is skipped before the content is checked.
                    using (TextReader tr = new StreamReader(file.FullName, enc))
                    {
                        // Skip title/header line
                        tr.ReadLine();

                        // Create string containing rest of file
                        tempStr = tr.ReadToEnd();
                        tr.Close();
                    }

                    // Detect encrypted files by comparing first 5 characters to an appropriate XML header string
                    if (!tempStr.StartsWith("<?xml", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Decrypt whatever is in the file
                        tempStr = FileEncryption.Decrypt(enc.GetBytes(tempStr));
                    }
                    #endregion

                    // Deserialize from a MemoryStream holding the original bytes, so the XML reader
                    // handles the file's own encoding without any possible transcription issues.
                    using (var ms = new MemoryStream())
                    {
                        // Turn the string back into its bytes with the same 1 byte to 1 char encoding
                        var data = enc.GetBytes(tempStr);

                        // With ISO8859-1 each char is one byte, so this gives back exactly the
                        // bytes that were read or decrypted.
                        ms.Write(data, 0, data.Length);
                        ms.Position = 0; // Ensure StreamReader grabs from beginning
                        // Deserialize from the not-encrypted memory stream
                        CurrentUserSettings = utils.LoadXml<UserSettings>(ms);

                        // Close memory stream
                        ms.Close();
                    }
                }
                catch (Exception ex)
                {
                    // The inner exception is not kept; only its message goes into the new text.
                    throw new Exception(string.Format(
                        "An error has occured while trying to load the User Settings file '{0}'.\nFull Error Message:\n{1}",
                        Path.Combine(UserSettingsPath, USER_SETTINGS_FILE), ex.Message));
                }
            }
            else
            {
                // A missing or oversized file is replaced by the defaults at once, so the folder
                // always holds a settings file afterwards.
                m_UserSettings = UserSettings.DefaultSettings;
                SaveUserSettingsFile();
            }

            if (m_UserSettings != null)
            {
                // This also runs after a successful load, so a settings file whose inspection
                // folder has been deleted gets a fresh copy.
                if (string.IsNullOrWhiteSpace(m_UserSettings.MobileInspectionPath) ||
                    !Directory.Exists(m_UserSettings.MobileInspectionPath))
                {
                    //create a copy of the Mobile Inspections folder in the user's settings folder
                    m_UserSettings.CreateMobileInspectionsFolder(UserSettingsPath, m_AppStartupPath);
                    SaveUserSettingsFile();
                }
            }
        }

        /// <summary>
        /// Attempts to save the user settings file.
        /// </summary>
        public void SaveUserSettingsFile()
        {
            // Despite the name, these bytes are the plain serialized XML; the settings file is
            // written without encryption.
            byte[] encryptedData = null;

            // Serialize as string into memory stream
            using (var ms = new MemoryStream())
            {
                var xmlSerializer = new XmlSerializer(typeof(UserSettings));
                // The writer is not flushed before the length is read. So the array only holds
                // what the serializer has already pushed into the stream.
                TextWriter tw = new StreamWriter(ms);
                xmlSerializer.Serialize(tw, CurrentUserSettings);
                ms.Position = 0;
                BinaryReader br = new BinaryReader(ms);
                encryptedData = new byte[ms.Length];
                br.Read(encryptedData, 0, encryptedData.Length);

                ms.Close();
            }

            if (encryptedData == null)
            {
                return;
            }

            // FileMode.Create truncates any existing file before the header and data are written.
            using (var fs = new FileStream(Path.Combine(UserSettingsPath, USER_SETTINGS_FILE), FileMode.Create))
            {
                const string header = "MiraTix User Settings File\r\n";
                byte[] encHeader = System.Text.Encoding.GetEncoding("ISO8859-1").GetBytes(header);
                fs.Write(encHeader, 0, encHeader.Length); // Write header
                fs.Flush();
                fs.Write(encryptedData, 0, encryptedData.Length); // write settings data
                fs.Flush();

                fs.Close();
            }
        }

        /// <summary>
        /// Attempts to load the user contacts file.
        /// </summary>
        public void LoadUserContactsFile()
        {
            string filename = Path.Combine(UserSettingsPath, USER_EMAIL_CONTACTS_FILE);
            // A missing contacts file is created empty, so each later load takes the decrypt path.
            if (!File.Exists(filename))
            {
                m_UserEmailContacts = new UserEmailContacts();
                SaveUserContactsFile();
                return;
            }

            try
            {
                // Decrypt file and serialize from memory stream
                var fileStream = new FileStream(filename, FileMode.Open);
                var fileContents = new byte[fileStream.Length];
                fileStream.Read(fileContents, 0, fileContents.Length);
                fileStream.Close();

                // Decrypt via external file encryption utility & output result
                var clearText = FileEncryption.DecryptZALDERENFile(fileContents);


                var memStrm = new MemoryStream();
                TextWriter tw = new StreamWriter(memStrm);
                tw.Write(clearText);
                tw.Flush();

                memStrm.Position = 0;

                m_UserEmailContacts = new UserEmailContacts();

                var xmlSerializer = new XmlSerializer(typeof(UserEmailContacts));
                TextReader reader = new StreamReader(memStrm);
                // The empty instance made above is replaced by the deserialized one.
                m_UserEmailContacts = (UserEmailContacts)xmlSerializer.Deserialize(reader);

                // Close the streams
                memStrm.Close();
                reader.Close();
                tw.Close();
            }
            catch (Exception ex)
            {
                throw new Exception("An error has occured while trying to load the User Email Contacts file '" +
                                    filename + "'.\nFull Error Message:\n" + ex.Message);
            }
        }

        /// <summary>
        /// Attempts to save the user contact file.
        /// </summary>
        public void SaveUserContactsFile()
        {
            // Every failure here is swallowed. The caller gets no sign that the file was not
            // written, and a partly written file may be left behind.
            var ms = new MemoryStream();
            TextWriter tw = null;
            BinaryReader br = null;
            FileStream fileStream = null;

            try
            {
                // Serialize the contact list into a memory stream
                var xmlSerializer = new XmlSerializer(typeof(UserEmailContacts));
                tw = new StreamWriter(ms);

                xmlSerializer.Serialize(tw, CurrentUserEmailContacts);
                ms.Position = 0;
                br = new BinaryReader(ms);
                var encryptedData = new byte[ms.Length];
                br.Read(encryptedData, 0, encryptedData.Length);
                br.Close();

                // Encrypt the memory stream & overwrite contents
                encryptedData = FileEncryption.Encrypt(encryptedData);

                // Write file
                fileStream = new FileStream(Path.Combine(UserSettingsPath, USER_EMAIL_CONTACTS_FILE), FileMode.Create);
                const string header = "MiraTix User Email Contacts File\r\n";
                var encHeader = System.Text.Encoding.GetEncoding("ISO8859-1").GetBytes(header);
                fileStream.Write(encHeader, 0, encHeader.Length);
                fileStream.Flush();
                fileStream.Write(encryptedData, 0, encryptedData.Length);
                fileStream.Flush();
            }
            catch
            {
                //failure;
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                }
                if (br != null)
                {
                    br.Close();
                }
                if (tw != null)
                {
                    tw.Close();
                }
                ms.Close();
            }
        }
    }
}
