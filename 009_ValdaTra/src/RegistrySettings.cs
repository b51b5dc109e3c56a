namespace ValdaTra
{
    using Microsoft.Win32;
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Windows.Forms;

    /// <summary>
    /// Quick access to all registry values used by MiraTix!
    /// </summary>
    internal static class RegistrySettings
    {
        private const string ZALDERENProgKey = @"Software\ZALDEREN Software\{0}";
        private const string ZALDERENProgKeyx64 = @"Software\Wow6432Node\ZALDEREN Software\{0}";
        private const string ZALDERENForms = @"ZALDERENForms";
        private const string MiraTix = @"MiraTix";
        private const string ZALDERENFormsDefaultFolder = @"C:\ZALDERENForms";
        private const string InstallFolder = "Install Folder";

        /// <summary>
        /// First Run value stored in the registry
        /// </summary>
        public static Boolean firstRun
        {
            get
            {
                // Only "True" in any case counts as a first run; a missing value means false.
                return (RegistryAccessor.getCurrentUserValueForRegistyKey(String.Format(ZALDERENProgKey, MiraTix), "FirstRun").Equals("True", StringComparison.CurrentCultureIgnoreCase));
            }
            set
            {
                RegistryAccessor.setCurrentUserValueForRegistyKey(String.Format(ZALDERENProgKey, MiraTix), "FirstRun", value.ToString());
            }
        }

        /// <summary>
        /// Indicates if the user has installed ZALDERENForms on his machine!
        /// </summary>
        public static Boolean ZALDERENFormsInstalled
        {
            get
            {
                Boolean value = false;

                // The installed-program check comes first; the file class registration and folder
                // checks are fallbacks.
                value = RegistryAccessor.checkIsInstalledForProgramName(ZALDERENForms);

                if (!value)
                {
                    try
                    {
                        if (Registry.ClassesRoot.OpenSubKey("ZALDERENForms.Document", false) != null)
                        {
                            value = true;
                        }
                        // The folder test runs only when the Document class is not registered. It
                        // also counts a data folder found by the fallback in ZALDERENFormsFolder.
                        if (!value && ZALDERENFormsFolder != string.Empty)
                        {
                            value = true;
                        }
                    }
                    catch
                    {
                    }
                }

                return value;
            }
        }

        public static String ZALDERENFormsFilesFolder
        {
            get
            {
                String value = ZALDERENFormsFolder;

                if (!String.IsNullOrWhiteSpace(value))
                {
                    return value + @"\" + @"Files";
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public static String ZALDERENFormsCurrentVersion
        {
            get
            {
                String value = string.Empty;

                try
                {
                    FileVersionInfo info = FileVersionInfo.GetVersionInfo(ZALDERENFormsFolder + @"\ZALDERENForms.exe");
                    value = info.FileMajorPart.ToString();
                    value += "." + info.FileMinorPart.ToString();
                    value += "." + info.FilePrivatePart.ToString();
                }
                catch
                {
                    value = string.Empty;
                }

                return value;
            }
        }
        public static Boolean ZALDERENFormsLicenseAgree
        {
            get
            {
                // 1 January 2001 is the placeholder date used when no agreement is stored, so any
                // date in the year 2001 is treated as not agreed.
                return (ZALDERENFormsLicenseAgreeDate.Year == 2001 ? false : true);
            }
        }
        public static DateTime ZALDERENFormsLicenseAgreeDate
        {
            get
            {
                // Convert.ToDateTime parses with the current culture and throws on text it cannot
                // parse. The placeholder reads the same in month-first and day-first cultures.
                String value = @"01/01/2001";

                String regValue = RegistryAccessor.getCurrentUserValueForRegistyKey(String.Format(ZALDERENProgKey, ZALDERENForms), "License Agreement Date");
                if (!String.IsNullOrWhiteSpace(regValue)) value = regValue;

                return Convert.ToDateTime(value);
            }
        }
        public static String ZALDERENFormsLicenseAgreeVersion
        {
            get
            {
                return RegistryAccessor.getCurrentUserValueForRegistyKey(String.Format(ZALDERENProgKey, ZALDERENForms), "License Agreement Version");
            }
        }
        /// <summary>
        /// Writes only when the forms product's current-user key already exists. The key is never
        /// created, and any failure is silently ignored.
        /// </summary>
        public static void SetZALDERENFormsLicenseAgree(String date, String version)
        {
            RegistryKey regKey = null;
            try
            {
                regKey = Registry.CurrentUser.OpenSubKey(@"Software\ZALDEREN Software\ZALDERENForms", true);
                if (regKey != null)
                {
                    regKey.SetValue("License Agreement Date", date, RegistryValueKind.String);
                    regKey.SetValue("License Agreement Version", version, RegistryValueKind.String);
                }
            }
            catch 
            {
            }
            finally
            {
                if (regKey != null)
                {
                    regKey.Close();
                    regKey.Dispose();
                }
            }

        }
        /// <summary>
        /// Indicates if the user has a valid registration for ZALDERENForms!
        /// </summary>
        public static Boolean ZALDERENFormsRegistered
        {
            get
            {
                // Registered unless a line contains "USER CODE = demo". The match is case
                // sensitive and spacing sensitive, and a missing ini file counts as not
                // registered.
                Boolean value = true;
                // The settings file is read through a copy that is overwritten and then deleted. A
                // second caller, or ZALDERENFormsListsFolder, uses the same copy name in the same
                // folder, so concurrent calls can delete each other's copy.
                String dataFolder = ZALDERENFormsDataFolder;
                String lineValue = string.Empty;
                lineValue = dataFolder + @"\ZALDERENForms.ini";
                FileInfo info = null;
                if (File.Exists(lineValue))
                {
                    File.Copy(lineValue, dataFolder + @"\CopyZALDERENForms.ini", true);
                    info = new FileInfo(dataFolder + @"\CopyZALDERENForms.ini");
                }
                else
                {
                    return false;
                }

                if (info == null) return false;

                using (StreamReader file = new StreamReader(info.FullName))
                {
                    if (file != null)
                    {
                        while (!file.EndOfStream)
                        {
                            lineValue = file.ReadLine();
                            if (lineValue.Contains(@"USER CODE = demo"))
                            {
                                value = false;
                                break;
                            }
                        }
                    }
                    file.Close();
                }
                info.Delete();

                return value;
            }
        }

        /// <summary>
        /// Indicates if the installed copy of ZALDERENForms has any updates
        /// which can be found in the .fm files in the install folder
        /// of ZALDERENForms!
        /// </summary>
        public static Boolean ZALDERENFormsHasUpdatedFiles
        {
            get
            {
                Boolean value = false;


                 // When the folder is empty, DirectoryInfo resolves against nothing usable and
                 // throws, so callers depend on ZALDERENFormsFolder being found.
                 DirectoryInfo info = new DirectoryInfo(ZALDERENFormsFolder);

                 if (info.Exists)
                 {
                     // The extension test keeps only files ending exactly in ".fm", because the
                     // "*.fm" pattern can also match longer extensions.
                     FileInfo[] infFiles = info.GetFiles("*.fm", SearchOption.TopDirectoryOnly);
                     foreach (FileInfo fle in infFiles)
                     {
                         if (fle.Extension == @".fm")
                         {
                             value = true;
                             break;
                         }
                     }
                 }
                return value;
            }
        }
        /// <summary>
        /// The machine-wide "Install Folder" value of the forms program.
        /// </summary>
        private static String ZALDERENFormsInstallFolder
        {
            get
            {
                return RegistryAccessor.getLocalMachineValueForRegistyKey(String.Format(Environment.Is64BitOperatingSystem ? ZALDERENProgKeyx64 : ZALDERENProgKey, ZALDERENForms), InstallFolder);
            }
        }

        /// <summary>
        /// Resolution order is the machine-wide "Install Folder" value first, then the data folder.
        /// ZALDERENFormsDataFolder reads the registry value itself, so an empty registry value with
        /// no ZALDERENSystem.ini in the current directory resolves to empty.
        /// </summary>
        public static String ZALDERENFormsFolder
        {
            get
            {
                // Check at Windows registry
                String value = ZALDERENFormsInstallFolder;
                if (!String.IsNullOrWhiteSpace(value)) 
                {
                    return value; 
                }
                else
                {
                    //Check at Data Folder
                    if (Directory.Exists(ZALDERENFormsDataFolder))
                    {
                        return ZALDERENFormsDataFolder; 
                    }
                }

                return string.Empty;
            }
        }
        /// <summary>
        /// Returns the first "LISTS FOLDER =" value, trimmed, always ending in a backslash, e.g.
        /// "LISTS FOLDER = D:\Lists" gives "D:\Lists\". Returns empty when the ini or the key is
        /// absent.
        /// </summary>
        public static String ZALDERENFormsListsFolder
        {
            get
            {
                String dataFolder = ZALDERENFormsDataFolder;
                string strLine = string.Empty;
                String listsValue = string.Empty;
                strLine = dataFolder + @"\ZALDERENForms.ini";
                FileInfo info = null;
                if (File.Exists(strLine))
                {
                    File.Copy(strLine, dataFolder + @"\CopyZALDERENForms.ini", true);
                    info = new FileInfo(dataFolder + @"\CopyZALDERENForms.ini");
                }
                else
                {
                    return string.Empty;
                }

                if (info == null) return string.Empty;

                using (StreamReader file = new StreamReader(info.FullName))
                {
                    if (file != null)
                    {
                        while (!file.EndOfStream)
                        {
                            strLine = file.ReadLine();
                            if (strLine.Contains(@"LISTS FOLDER ="))
                            {
                                listsValue = strLine.Replace(@"LISTS FOLDER =", string.Empty).Trim();
                                if (listsValue.EndsWith(@"\"))
                                {
                                    break;
                                }
                                else
                                {
                                    listsValue += @"\";
                                    break;
                                }
                            }
                        }
                    }
                    file.Close();
                }
                info.Delete();

                return listsValue;

            }
        }
        /// <summary>
        /// Value of the first "AUTO UPDATE PERMISSIONS =" line with that prefix removed and
        /// trimmed. If no line matches, the last line read is returned unchanged, because the same
        /// variable holds each line.
        /// </summary>
        public static String AutoUpdatePermissions
        {
            get
            {
                string value = string.Empty;
                FileInfo info = new FileInfo(ZALDERENFormsFolder + @"\ZALDERENSystem.ini");
                if (info.Exists)
                {
                    // The copy is made beside the original and reopened by the same path, so both
                    // must stay in ZALDERENFormsFolder.
                    File.Copy(info.FullName, info.Directory + @"\CopyZALDERENSystem.ini", true);
                    info = new FileInfo(ZALDERENFormsFolder + @"\CopyZALDERENSystem.ini");
                }
                else
                {
                    return string.Empty;
                }
                using (StreamReader file = new StreamReader(info.FullName))
                {
                    if (file != null)
                    {
                        while (!file.EndOfStream)
                        {
                            value = file.ReadLine();
                            if (value.Contains(@"AUTO UPDATE PERMISSIONS ="))
                            {
                                value = value.Replace(@"AUTO UPDATE PERMISSIONS =", "");
                                value = value.Trim();
                                break;
                            }
                        }
                    }
                    file.Close();
                    file.Dispose();
                }
                info.Delete();
                info = null;

                return value;
            }
        }
        public static String ZALDERENFormsDefinitionsFolder
        {
            get
            {
                String value = ZALDERENFormsDataFolder;

                if (!String.IsNullOrWhiteSpace(value))
                {
                    return value + @"\" + @"Definitions";
                }
                else
                {
                    return string.Empty;
                }
            }
        }
        /// <summary>
        /// The data folder is the first line of ZALDERENSystem.ini in the install folder, read from
        /// a temporary copy that is deleted afterwards. Returns empty when that file is missing,
        /// and null when the file is empty, because ReadLine returns null at end of stream.
        /// </summary>
        public static String ZALDERENFormsDataFolder
        {
            get
            {
                string value = string.Empty;
                FileInfo info = new FileInfo(ZALDERENFormsInstallFolder + @"\ZALDERENSystem.ini");
                if (info.Exists)
                {
                    File.Copy(info.FullName, info.Directory + @"\CopyZALDERENSystem.ini", true);
                    info = new FileInfo(ZALDERENFormsInstallFolder + @"\CopyZALDERENSystem.ini");
                }
                else
                {
                    return string.Empty;
                }
                using (StreamReader file = new StreamReader(info.FullName))
                {
                    value = file.ReadLine();
                    file.Close();
                }
                info.Delete();
                info = null;

                return value;
            }
        }
        public static Boolean ActiveSyncInstalled
        {
            get
            {
                Boolean value = false;
                try
                {
                    // Presence of the ceappmgr.exe app-path key marks the sync tool as installed;
                    // errors opening it count as not installed.
                    if (Registry.LocalMachine.OpenSubKey(@"Software\microsoft\windows\currentversion\app paths\ceappmgr.exe") != null)
                    {
                        value = true;
                    }
                }
                catch (Exception)
                {
                }
                return value;
            }
        }
        /// <summary>
        /// Last User logged By!
        /// </summary>
        public static String LastUserLogonName
        {
            get
            {
                return (RegistryAccessor.getCurrentUserValueForRegistyKey(String.Format(ZALDERENProgKey, MiraTix), "LastLogonName"));
            }
            set
            {
                RegistryAccessor.setCurrentUserValueForRegistyKey(String.Format(ZALDERENProgKey, MiraTix), "LastLogonName", value);
            }
        }

        /// <summary>
        /// Indicates if the user wants to remember the last logon details!
        /// </summary>
        public static Boolean LastUserRememberMe
        {
            get
            {
                Int32 result = 0;
                // Any non-numeric or missing value parses to 0, which means false; the setter
                // writes "1" or "0".
                Int32.TryParse((RegistryAccessor.getCurrentUserValueForRegistyKey(String.Format(ZALDERENProgKey, MiraTix), "RemLastUser")), out result);
                if (result != 0) return true;
                return false;
            }

            set
            {
                RegistryAccessor.setCurrentUserValueForRegistyKey(String.Format(ZALDERENProgKey, MiraTix), "RemLastUser", (value ? "1" : "0"));
            }
        }

        /// <summary>
        /// Location where MiraTix Code is installed!
        /// </summary>
        public static String InstallPath
        {
            get
            {
                // Uses the same 64-bit redirection rule as ZALDERENFormsFolder, so the getter and
                // setter address the same key.
                return (RegistryAccessor.getLocalMachineValueForRegistyKey(String.Format(Environment.Is64BitOperatingSystem ? ZALDERENProgKeyx64 : ZALDERENProgKey, MiraTix), InstallFolder));
            }

            set
            {
                try
                {
                    // Writing under LocalMachine usually needs elevation, and failures are
                    // swallowed, so a set may have no effect.
                    RegistryAccessor.setLocalMachineValueForRegistyKey(String.Format(Environment.Is64BitOperatingSystem ? ZALDERENProgKeyx64 : ZALDERENProgKey, MiraTix), InstallFolder, value);
                }
                catch (Exception) { }
            }
        }
    }
}
