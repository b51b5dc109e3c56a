using Microsoft.Win32;
using System.IO;


namespace TorvoVan
{
    public class WindowsRegistry
    {
        /// <summary>
        /// Returns null when the key does not exist.
        /// </summary>
        public static RegistryKey GetLocalMachineRegistryKey(string pKeyName)
        {
            return Registry.LocalMachine.OpenSubKey(pKeyName);
        }

        /// <summary>
        /// Null when either the key or the value is missing.
        /// </summary>
        public static object GetLocalMachineKeyValue(string pKeyName, string pValueName)
        {
            RegistryKey key = GetLocalMachineRegistryKey(pKeyName);
            if (key != null)
            {
                return key.GetValue(pValueName);
            }

            return null;
        }

        public static string GetZALDERENInstallFolder()
        {
            return zalderenFormsFolder();
        }

        /// <summary>
        /// Lookup order: the Wow6432Node path first, then the plain Software path, then
        /// C:\ZALDERENForms if that folder exists. Returns an empty string when none applies.
        /// Values that are blank or not strings are skipped.
        /// </summary>
        static string zalderenFormsFolder()
        {
            string path = string.Empty;
            path = GetLocalMachineKeyValue(@"Software\Wow6432Node\ZALDEREN Software\ZALDERENForms", "Install Folder") as string;
            if (!string.IsNullOrWhiteSpace(path))
            {
                return path;
            }

            path = GetLocalMachineKeyValue(@"Software\ZALDEREN Software\ZALDERENForms", "Install Folder") as string;
            if (!string.IsNullOrWhiteSpace(path))
            {
                return path;
            }

            path = @"C:\ZALDERENForms";
            if (!Directory.Exists(path))
            {
                return string.Empty;
            }

            return path;
        }
    }//Class
}//namespace
