/*
 * Sets up a Windows Mobile device for MiraTix over the RAPI connection. The Compact Framework
 * files are copied from the local SetupNETCFv2 folder into NETCFv2 under the directory from
 * GetActiveSyncDirectory. They are then installed silently by the application manager whose path
 * the registry holds. The MiraTix CAB is copied to \Temp on the device and started with wceload,
 * either in one call or in two through CopyCABToDevice and StartMiraTixInstaller. Other methods
 * read the device registry and storage to tell whether MiraTix or a new enough Compact Framework
 * is present and whether there is enough free space. Call Connect first: GetMBFreeOnDevice and the
 * folder scan in MiraTixInstalled check the connection themselves, but the copy methods do not.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using OpenNETCF.Desktop.Communication;
using System.Threading;
using Microsoft.Win32;


namespace MimeZo.Installers
{
    public class MiraTixWinMobileInstaller
    {
        /// <summary>
        /// Appended directly to the startup path, so it carries its own leading backslash.
        /// </summary>
        private const string MiraTix_SETUP_FILES = @"\SetupMiraTix";
        private const string NETCFv2_SETUP_FILES = @"\SetupNETCFv2";

        /// <summary>
        /// A device-side path from the device root. CAB file names are appended to it without a
        /// separator.
        /// </summary>
        private const string CALTETIA_TEMP_FOLDER = @"\Temp";

        /// <summary>
        /// Install reads the unnamed default value of this key as the full path of the application
        /// manager executable.
        /// </summary>
        private const string CEAPPMGR_PATH = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\CEAPPMGR.EXE";
        /// <summary>
        /// GetActiveSyncDirectory reads the InstalledDir value under this key.
        /// </summary>
        private const string ACTIVESYNC_INSTALL_PATH = @"SOFTWARE\Microsoft\Windows CE Services";

        private const string ACTIVESYNC_NETCF_SUBDIR = @"\NETCFv2";
        private const string ACTIVESYNC_MIRATIX_SUBDIR = @"\MiraTix";

        private const string CEAPPMGR_EXE_FILE = @"CEAPPMGR.EXE";
        private const string NETCF_INI_FILE = @"NETCFv2.ini";
        private const string MIRATIX_INI_FILE = @"MiraTix.ini";

        private const string ROOT_PATH = @"\";
        private const string MOBILE_PATH = @"\Program Files\MiraTix\";
        private const string MOBILE_INSPECTIONS_FOLDER = @"MobileInspections\";

        private const string LICENSE_FILE_NAME = @"License.txt";

        private string m_MiraTixInstallFolder;
        private string m_NetCFInstallFolder;

        /// <summary>
        /// Every device call goes through this one object, and Connect and Disconnect act on it.
        /// </summary>
        private RAPI m_RAPI;

        public MiraTixWinMobileInstaller(string pAppStartupPath)
        {
            // Example: startup path C:\App gives C:\App\SetupMiraTix and
            // C:\App\SetupNETCFv2.
            m_MiraTixInstallFolder = pAppStartupPath + MiraTix_SETUP_FILES;
            m_NetCFInstallFolder = pAppStartupPath + NETCFv2_SETUP_FILES;

            m_RAPI = new RAPI();
            // Both constructors pause 500 ms after the RAPI object is set, so building an
            // installer always takes at least that long.
            Thread.Sleep(500);
        }

        /// <summary>
        /// The RAPI object belongs to the caller, so Disconnect here also disconnects it for any
        /// other user of that object.
        /// </summary>
        public MiraTixWinMobileInstaller(string pAppStartupPath, RAPI pRAPI)
        {
            m_MiraTixInstallFolder = pAppStartupPath + MiraTix_SETUP_FILES;
            m_NetCFInstallFolder = pAppStartupPath + NETCFv2_SETUP_FILES;

            m_RAPI = pRAPI;
            Thread.Sleep(500);
        }

        public void Connect()
        {
            // With no device present, this returns quietly without connecting, so callers must
            // check Connected afterwards.
            if (m_RAPI.DevicePresent == true)
            {
                m_RAPI.Connect(true, 10);
            }
        }

        public void Disconnect()
        {
            // Disconnect is called only when a device is present and connected, so a second call,
            // or a call with no device, does nothing.
            if ((m_RAPI.DevicePresent == true) && (m_RAPI.Connected == true))
            {
                m_RAPI.Disconnect();
            }
        }

        public bool DevicePresent
        {
            get
            {
                return m_RAPI.DevicePresent;
            }
        }

        public bool Connected
        {
            get
            {
                return m_RAPI.Connected;
            }
        }

        public string MiraTixCABFolder
        {
            get
            {
                return m_MiraTixInstallFolder;
            }
        }

        public string DotNetCFInstallFolder
        {
            get
            {
                return m_NetCFInstallFolder;
            }
        }

        public void Install()
        {
            // OpenSubKey returns null when the key is absent. The GetValue call below then throws
            // and is reported as the registry error.
            RegistryKey key = Registry.LocalMachine.OpenSubKey(CEAPPMGR_PATH);

            string m_CMDAppMgrPath;
            string m_PathDestNetCFFolder;

            try
            {
                m_CMDAppMgrPath = (string)key.GetValue(null);
                key.Close();
            }
            catch (Exception e)
            {
                throw new Exception("An error occured while accessing the registry to retreive the ActiveSync folder.  Please ensure that you have Administrator user priviledges and that ActiveSync is installed correctly.\nDetailed Message:" + e.Message);
            }

            // Only the Compact Framework package is staged and run here. The inspection CAB goes
            // separately through SilentInstallMiraTixCAB or CopyCABToDevice.
            m_PathDestNetCFFolder = GetActiveSyncDirectory() + ACTIVESYNC_NETCF_SUBDIR;

            // GetActiveSyncDirectory is called outside any try, so its own exception reaches the
            // caller unchanged. Example: InstalledDir C:\Sync gives C:\Sync\NETCFv2.
            try
            {
                // CreateDirectory also succeeds when the folder already exists, so a rerun reuses
                // it.
                Directory.CreateDirectory(m_PathDestNetCFFolder);
            }
            catch (Exception e)
            {
                throw new Exception("An error occured while creating the installation directory in the ActiveSync folder.  Please ensure you have ActiveSync installed correctly and your permissions allow you to modify the ActiveSync folder." + e.Message);
            }

            try
            {
                foreach (string file in Directory.GetFiles(m_NetCFInstallFolder))
                {
                    // Overwrite is true, so files from an earlier run are replaced. Only top-level
                    // files are copied; subfolders of the setup folder are skipped.
                    File.Copy(file, Path.Combine(m_PathDestNetCFFolder, Path.GetFileName(file)), true);
                }
            }
            catch (Exception e)
            {
                throw new Exception("An error occured while copying the installation files into the ActiveSync folder.  Please ensure you have ActiveSync installed correctly and your permissions allow you to modify the ActiveSync folder." + e.Message);
            }

            try
            {
                Process proc = new Process();
                proc.StartInfo.FileName = m_CMDAppMgrPath;
                // Example: "C:\Sync\NETCFv2\NETCFv2.ini" /SilentInstall. WaitForExit blocks until
                // the manager exits, and its exit code is not checked.
                proc.StartInfo.Arguments = "\"" + Path.Combine(m_PathDestNetCFFolder, NETCF_INI_FILE) + "\" /SilentInstall";
                proc.Start();
                proc.WaitForExit();
            }
            catch (Exception e)
            {
                throw new Exception("An error occured while launching the ActiveSync installation.  Please ensure you have ActiveSync installed correctly." + e.Message);
            }
        }

        private string GetActiveSyncDirectory()
        {
            string m_ActiveSyncDir;

            RegistryKey key = Registry.LocalMachine.OpenSubKey(ACTIVESYNC_INSTALL_PATH);
            if (key == null)
            {
                throw new Exception("An error occured while accessing the registry to retreive the ActiveSync folder.  Please ensure that you have Administrator user priviledges and that ActiveSync is installed correctly.");
            }

            // A missing InstalledDir gives null. Install's string concatenation then produces just
            // \NETCFv2.
            m_ActiveSyncDir = (string)key.GetValue("InstalledDir");
            key.Close();

            return m_ActiveSyncDir;
        }

        public void SilentInstallMiraTixCAB(string pPathToCABDir, string pCABFileName)
        {
            // The name is appended as is, so it needs a leading backslash: \Setup.cab gives
            // \Temp\Setup.cab.
            string mPathDestMiraTixFile = CALTETIA_TEMP_FOLDER + pCABFileName;

            string[] pathItems = CALTETIA_TEMP_FOLDER.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            string tempPath = string.Empty;

            // Builds each ancestor path in turn and creates any that are missing. For \Temp the
            // only item is Temp, so the only path checked is \Temp.
            for (int i = 0; i < pathItems.Length; i++)
            {
                tempPath += ("\\" + pathItems[i]);
                if (!m_RAPI.DeviceFileExists(tempPath))
                {
                    m_RAPI.CreateDeviceDirectory(tempPath);
                }
            }

            // An older copy is removed first, even though the copy below is also told to
            // overwrite.
            if (m_RAPI.DeviceFileExists(mPathDestMiraTixFile))
            {
                m_RAPI.DeleteDeviceFile(mPathDestMiraTixFile);
            }

            // The local source is plain concatenation too. Example: directory C:\Cabs with name
            // \Setup.cab gives C:\Cabs\Setup.cab.
            m_RAPI.CopyFileToDevice(pPathToCABDir + pCABFileName, mPathDestMiraTixFile, true);
            // This launches wceload on the device and passes /delete 0 as written. Nothing here
            // waits for the install to finish.
            m_RAPI.CreateProcess(@"\windows\wceload.exe", "/delete 0 \"" + mPathDestMiraTixFile + "\"");
        }

        /// <summary>
        /// Same staging as SilentInstallMiraTixCAB, but without starting the installer.
        /// Returns the device path for StartMiraTixInstaller.
        /// </summary>
        public string CopyCABToDevice(string pPathToCABDir, string pCABFileName)
        {
            string mPathDestMiraTixFile = CALTETIA_TEMP_FOLDER + pCABFileName;

            string[] pathItems = CALTETIA_TEMP_FOLDER.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            string tempPath = string.Empty;

            for (int i = 0; i < pathItems.Length; i++)
            {
                tempPath += ("\\" + pathItems[i]);
                if (!m_RAPI.DeviceFileExists(tempPath))
                {
                    m_RAPI.CreateDeviceDirectory(tempPath);
                }
            }

            if (m_RAPI.DeviceFileExists(mPathDestMiraTixFile))
            {
                m_RAPI.DeleteDeviceFile(mPathDestMiraTixFile);
            }

            m_RAPI.CopyFileToDevice(pPathToCABDir + pCABFileName, mPathDestMiraTixFile, true);
            return mPathDestMiraTixFile;
        }

        public void StartMiraTixInstaller(string pMobilePathToCAB)
        {
            // Expects the device path returned by CopyCABToDevice and makes the same launch as the
            // end of SilentInstallMiraTixCAB.
            m_RAPI.CreateProcess(@"\windows\wceload.exe", "/delete 0 \"" + pMobilePathToCAB + "\"");
        }

        public bool MiraTixInstalled()
        {
            bool retVal = false;

            try
            {
                // Opened read-only. The trailing NUL character is part of the key name as written.
                CERegistryKey MiraTixkey = CERegistry.LocalMachine.OpenSubKey("SOFTWARE\\Apps\\MiteNor MiraTix\0", false);
                if (MiraTixkey != null)
                {
                    // A missing Instl value makes ToString throw. The empty catch then leaves
                    // retVal false, and the file search below runs.
                    if (Convert.ToInt32(MiraTixkey.GetValue("Instl").ToString()) == 1)
                    {
                        retVal = true;
                    }
                    MiraTixkey.Close();
                }
            }
            catch (Exception)
            {
            }

            // If the registry does not confirm an install, the method searches for the license
            // file under root folders of the device.
            if (retVal == false)
            {
                if ((m_RAPI.DevicePresent == true) && (m_RAPI.Connected == true))
                {
                    if (m_RAPI.DeviceFileExists(ROOT_PATH))
                    {
                        FileList rootFiles = m_RAPI.EnumFiles("*");
                        List<String> foldersToProcess = new List<string>();

                        foreach (FileInformation fileObj in rootFiles)
                        {
                            // Only entries whose attribute value is exactly 272 are collected.
                            // Entries with any other combination are skipped.
                            if (fileObj.FileAttributes == 272)
                            {
                                foldersToProcess.Add(fileObj.FileName);
                            }
                        }

                        foreach (string folder in foldersToProcess)
                        {
                            // Example: folder "Storage Card" gives \Storage Card\Program
                            // Files\MiraTix\MobileInspections\License.txt.
                            if (m_RAPI.DeviceFileExists(ROOT_PATH + folder + MOBILE_PATH + MOBILE_INSPECTIONS_FOLDER + LICENSE_FILE_NAME))
                            {
                                // The first match ends the search.
                                retVal = true;
                                break;
                            }
                        }

                    }
                }
            }

            return retVal;

        }

        /// <summary>
        /// Returns false only when free space is under 3 MB; pWarnings can still hold text when the
        /// result is true.
        /// </summary>
        public bool CanInstall(out string pWarnings)
        {
            bool canInstall = true;
            pWarnings = string.Empty;

            try
            {
                // GetMBFreeOnDevice returns 0 when there is no connection, so a missing device
                // falls into the under-3 MB case. Example: 8 MB adds the 12 MB warning and keeps
                // canInstall true.
                int retVal = GetMBFreeOnDevice();
                if (retVal < 3)
                {
                    canInstall = false;
                    pWarnings += "You have less than 3MB of storage space left on your Mobile Device.\n\nEven if you install both MiraTix and the .Net Compact Framework to a storage card 1MB of storage space is still used.\n\nYou must free some space on your Mobile Device before MiraTix can be installed.";
                }
                else if (retVal < 12)
                {
                    pWarnings += "You have less than 12MB of free space left on your Mobile Device.\n\nWhen installing you will need to ensure you install all the components to your storage card, as there is not enough space to install them on your device.";
                }
            }
            catch (Exception)
            {
            }

            // If reading free space throws, the error is dropped and the result is true with no
            // warning.
            return canInstall;
        }

        /// <summary>
        /// Returns true if any value name under the device's Compact Framework key reads as a high
        /// enough version. Any failure returns false.
        /// </summary>
        public bool CompactFrameworkInstalled()
        {
            bool retVal = false;

            try
            {
                CERegistryKey NETFCkey = CERegistry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\.NETCompactFramework", false);
                if (NETFCkey != null)
                {
                    string[] valueNames = NETFCkey.GetValueNames();
                    foreach (string valueName in valueNames)
                    {
                        if (valueName.IndexOf(".") > -1)
                        {
                            // Dots are removed before the digits are compared. Example:
                            // "2.0.6129.0" becomes "2061290"; the first digit 2 is not above 2, so
                            // the first six digits 206129 are tested and pass.
                            string verStr = valueName.Replace(".", string.Empty);
                            // A leading digit above 2 passes at once. Example: "3.5.7283.0" gives
                            // 3.
                            if (Convert.ToInt32(verStr.Substring(0, 1)) > 2)
                            {
                                retVal = true;
                                break;
                            }
                            else
                            {
                                if (verStr.Length >= 6)
                                {
                                    // Names with fewer than six digits after the dots are removed
                                    // never pass here. A name whose first six characters are not
                                    // all digits makes Convert throw, and the method returns
                                    // false.
                                    if (Convert.ToInt32(verStr.Substring(0, 6)) >= 206129)
                                    {
                                        retVal = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    NETFCkey.Close();
                }
            }
            catch (Exception)
            {
            }

            return retVal;
        }

        public int GetMBFreeOnDevice()
        {
            int MBFree = 0;

            if ((m_RAPI.DevicePresent == true) && (m_RAPI.Connected == true))
            {
                STORE_INFORMATION si = new STORE_INFORMATION();
                m_RAPI.GetDeviceStoreInformation(ref si);
                // Example: 3,670,016 bytes is 3.5 MB, and the cast truncates it to 3.
                MBFree = (int)((si.dwFreeSize) / 1048576.0); // Convert bytes to MB
            }

            return MBFree;
        }

        public void CopyDefaultUserToDevice(string pUserName, string pUserPassword)
        {
            // The file sits in a MobileInspections folder beside the setup folder, so
            // C:\App\SetupMiraTix gives C:\App\MobileInspections\default.txt. That folder
            // must already exist, or Create throws.
            FileInfo defaultdatadbFile = new FileInfo(m_MiraTixInstallFolder.Substring(0, m_MiraTixInstallFolder.LastIndexOf("\\")) + "\\MobileInspections" + "\\default.txt");
            if (defaultdatadbFile.Exists == false)
            {
                // Create returns an open stream, which is closed at once so the writer below can
                // open the file. Refresh updates the cached Exists value.
                defaultdatadbFile.Create().Close();
                defaultdatadbFile.Refresh();
            }

            if (defaultdatadbFile.Exists == true)
            {
                // The StreamWriter replaces any earlier contents of the file.
                StreamWriter txt_DataWriter = new StreamWriter(defaultdatadbFile.FullName);
                txt_DataWriter.Write(pUserName);
                txt_DataWriter.WriteLine();
                // The name is on the first line and the password on the second, with no line break
                // after the password.
                txt_DataWriter.Write(pUserPassword);
                txt_DataWriter.Close();


                try
                {
                    // Device target: \Program Files\MiraTix\MobileInspections\default.txt. A
                    // failed copy is ignored, and the local file is deleted either way.
                    m_RAPI.CopyFileToDevice(defaultdatadbFile.FullName, MOBILE_PATH + MOBILE_INSPECTIONS_FOLDER + "default.txt", true);
                }
                catch
                {
                }
                defaultdatadbFile.Delete();
            }

        }

    }

}
