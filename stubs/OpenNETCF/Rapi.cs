// Stand-in for OpenNETCF.Desktop.Communication, which talks to a Windows Mobile device over RAPI.
// Only the members MiraTixWinMobileInstaller calls. The device is a folder on this machine, named
// by the RAPI_DEVICE_FOLDER environment variable: it is present while that folder exists. Device
// paths ("\Temp\a.cab") are paths below the folder; the device registry is the folder Registry
// below it (a key is a folder, a value a file holding it); the store capacity in bytes is the
// number in the file StoreSize, and the free space is that less the size of the device's files.
// Processes started on the device are recorded in Processes.log.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace OpenNETCF.Desktop.Communication
{
    public struct STORE_INFORMATION
    {
        public int dwStoreSize;
        public int dwFreeSize;
    }

    public class FileInformation
    {
        public string FileName;
        public int FileAttributes;
    }

    public class FileList : List<FileInformation>
    {
    }

    internal static class Device
    {
        public static string Folder
        {
            get { return Environment.GetEnvironmentVariable("RAPI_DEVICE_FOLDER") ?? string.Empty; }
        }

        public static string Path(string devicePath)
        {
            string relative = devicePath.Replace('\\', System.IO.Path.DirectorySeparatorChar).TrimStart(System.IO.Path.DirectorySeparatorChar);
            return System.IO.Path.Combine(Folder, relative);
        }
    }

    public class RAPI
    {
        private const int DirectoryAttribute = 16;
        private const int TemporaryAttribute = 256;

        public bool DevicePresent
        {
            get { return Device.Folder.Length > 0 && Directory.Exists(Device.Folder); }
        }

        public bool Connected { get; private set; }

        public void Connect(bool sync, int timeoutSeconds)
        {
            Connected = DevicePresent;
        }

        public void Disconnect()
        {
            Connected = false;
        }

        public bool DeviceFileExists(string devicePath)
        {
            string path = Device.Path(devicePath);
            return File.Exists(path) || Directory.Exists(path);
        }

        public void CreateDeviceDirectory(string devicePath)
        {
            Directory.CreateDirectory(Device.Path(devicePath));
        }

        public void DeleteDeviceFile(string devicePath)
        {
            File.Delete(Device.Path(devicePath));
        }

        public void CopyFileToDevice(string localFile, string devicePath, bool overwrite)
        {
            string path = Device.Path(devicePath);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            File.Copy(localFile, path, overwrite);
        }

        public void CreateProcess(string application, string arguments)
        {
            File.AppendAllText(System.IO.Path.Combine(Device.Folder, "Processes.log"), application + " " + arguments + Environment.NewLine);
        }

        /// <summary>The entries of the device's root; storage folders carry the temporary flag.</summary>
        public FileList EnumFiles(string pattern)
        {
            FileList files = new FileList();
            files.AddRange(Directory.GetDirectories(Device.Folder, pattern).Select(d => new FileInformation { FileName = System.IO.Path.GetFileName(d), FileAttributes = DirectoryAttribute | TemporaryAttribute }));
            files.AddRange(Directory.GetFiles(Device.Folder, pattern).Select(f => new FileInformation { FileName = System.IO.Path.GetFileName(f), FileAttributes = 0 }));
            return files;
        }

        public void GetDeviceStoreInformation(ref STORE_INFORMATION storeInformation)
        {
            long capacity = long.Parse(File.ReadAllText(System.IO.Path.Combine(Device.Folder, "StoreSize")).Trim());
            long used = Directory.GetFiles(Device.Folder, "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length);
            storeInformation.dwStoreSize = (int)Math.Min(int.MaxValue, capacity);
            storeInformation.dwFreeSize = (int)Math.Max(0, Math.Min(int.MaxValue, capacity - used));
        }
    }

    public static class CERegistry
    {
        public static CERegistryKey LocalMachine
        {
            get { return new CERegistryKey(System.IO.Path.Combine(Device.Folder, "Registry", "LocalMachine")); }
        }
    }

    public class CERegistryKey
    {
        private readonly string m_Folder;

        internal CERegistryKey(string folder)
        {
            m_Folder = folder;
        }

        /// <summary>Null where the key is missing. A trailing NUL of the name is dropped.</summary>
        public CERegistryKey OpenSubKey(string name, bool writable)
        {
            string folder = System.IO.Path.Combine(m_Folder, name.TrimEnd('\0').Replace('\\', System.IO.Path.DirectorySeparatorChar));
            return Directory.Exists(folder) ? new CERegistryKey(folder) : null;
        }

        public object GetValue(string name)
        {
            string file = System.IO.Path.Combine(m_Folder, name);
            return File.Exists(file) ? File.ReadAllText(file).Trim() : null;
        }

        public string[] GetValueNames()
        {
            return Directory.GetFiles(m_Folder).Select(System.IO.Path.GetFileName).ToArray();
        }

        public void Close()
        {
        }
    }
}
