/*
 * Reads and writes values under HKEY_LOCAL_MACHINE and HKEY_CURRENT_USER, and detects installed
 * programs from the Uninstall keys. Each public accessor checks its inputs, opens the subkey,
 * hands off to getValueForKey or setValueForKey, and closes the key in a finally block. Failures
 * are swallowed: reads fall back to an empty string and writes do nothing, so callers cannot tell
 * a missing value from an error.
 */
using System;
using System.Linq;
using Microsoft.Win32;

namespace ValdaTra
{
    public class RegistryAccessor
    {
        /// <summary>
        /// Gets current machine value given the key path and value name.
        /// </summary>
        public static string getLocalMachineValueForRegistyKey(string registryKey, string valueName)
        {
            // A blank key path or value name returns the empty string before the registry is
            // touched.
            if (String.IsNullOrWhiteSpace(registryKey) || String.IsNullOrWhiteSpace(valueName))
            {
                return String.Empty;
            }

            String returnValue = String.Empty;

            RegistryKey key = null;
            try
            {
                // OpenSubKey returns null for a missing key. getValueForKey turns that into an
                // empty string rather than throwing.
                key = Registry.LocalMachine.OpenSubKey(registryKey);
                returnValue = getValueForKey(key, valueName);
            }
            catch
            {
                // Any exception, such as denied access, gives the same empty string as a missing
                // value.
                returnValue = String.Empty;
            }
            finally
            {
                // The key is released whether or not the read succeeded. The null check covers a
                // subkey that did not exist.
                if (key != null)
                {
                    key.Close();
                    key.Dispose();
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Gets current user value given the key path and value name.
        /// </summary>
        public static string getCurrentUserValueForRegistyKey(string registryKey, string valueName)
        {
            if (String.IsNullOrWhiteSpace(registryKey) || String.IsNullOrWhiteSpace(valueName))
            {
                return String.Empty;
            }

            String returnValue = String.Empty;

            RegistryKey key = null;
            try
            {
                key = Registry.CurrentUser.OpenSubKey(registryKey);
                returnValue = getValueForKey(key, valueName);
            }
            catch
            {
                returnValue = String.Empty;
            }
            finally
            {
                if (key != null)
                {
                    key.Close();
                    key.Dispose();
                }
            }

            return returnValue;
        }

        public static String getValueForKey(RegistryKey key, string valueName)
        {
            if (key == null || String.IsNullOrWhiteSpace(valueName))
            {
                return String.Empty;
            }

            // The String.Empty default makes a missing value yield "" rather than null. A
            // non-string value such as a DWORD 5 becomes "5" through ToString, and surrounding
            // whitespace is trimmed.
            return key.GetValue(valueName, String.Empty).ToString().Trim();
        }

        /// <summary>
        /// Sets current machine value given the key path, value name and value.
        /// </summary>
        public static void setLocalMachineValueForRegistyKey(string registryKey, string valueName, string value)
        {
            // A null value is rejected, but an empty string passes and is written.
            if (String.IsNullOrWhiteSpace(registryKey) || String.IsNullOrWhiteSpace(valueName) || value == null)
            {
                return;
            }

            RegistryKey key = null;
            try
            {
                // The key is opened writable. OpenSubKey does not create it, so for a missing
                // subkey key is null and setValueForKey returns without writing.
                key = Registry.LocalMachine.OpenSubKey(registryKey, true);
                setValueForKey(key, valueName, value);
            }
            catch
            {
                // Write failures are swallowed, and the finally block still closes the key.
                return;
            }
            finally
            {
                if (key != null)
                {
                    key.Close();
                    key.Dispose();
                }
            }
            return;
        }

        /// <summary>
        /// Sets current user value given the key path, value name and value.
        /// </summary>
        public static void setCurrentUserValueForRegistyKey(string registryKey, string valueName, string value)
        {
            if (String.IsNullOrWhiteSpace(registryKey) || String.IsNullOrWhiteSpace(valueName) || value == null)
            {
                return;
            }

            RegistryKey key = null;
            try
            {
                // As with the machine variant, a missing subkey means nothing is written.
                key = Registry.CurrentUser.OpenSubKey(registryKey, true);
                setValueForKey(key, valueName, value);
            }
            catch
            {
                return;
            }
            finally
            {
                if (key != null)
                {
                    key.Close();
                    key.Dispose();
                }
            }
            return;
        }

        public static void setValueForKey(RegistryKey key, string valueName, object value)
        {
            if (key == null || String.IsNullOrWhiteSpace(valueName) || value == null)
            {
                return;
            }
            // SetValue chooses the registry kind from the runtime type of value, so the string
            // setters above store string values.
            key.SetValue(valueName, value);
        }
        /// <summary>
        /// The native Uninstall key is checked first, then the Wow6432Node copy that holds 32-bit
        /// entries on 64-bit Windows. The result is true as soon as either has a match.
        /// </summary>
        public static bool checkIsInstalledForProgramName(string name)
        {
            if (checkIsInstalledForProgramName(name, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"))
            {
                return true;
            }
            if (checkIsInstalledForProgramName(name, @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall"))
            {
                return true;
            }
            return false;
        }

        private static bool checkIsInstalledForProgramName(string name, string registryKey)
        {
            // name itself is not checked here. An empty name matches the first subkey with any
            // DisplayName, because every string starts with the empty string. A null name makes
            // StartsWith throw inside the try, which yields false.
            if (String.IsNullOrWhiteSpace(registryKey))
            {
                return false;
            }

            RegistryKey key = null;
            bool returnValue = false;
            try
            {
                key = Registry.LocalMachine.OpenSubKey(registryKey);
                if (key == null)
                {
                    return false;
                }

                // Subkeys are opened one at a time as enumeration proceeds, and the loop stops at
                // the first match, so later entries are never opened.
                foreach (RegistryKey subkey in key.GetSubKeyNames().Select(keyName => key.OpenSubKey(keyName)))
                {
                    // The "as string" cast turns a missing or non-string DisplayName into null,
                    // and that entry is skipped.
                    string displayName = subkey.GetValue("DisplayName") as string;
                    // This is a prefix match ignoring case, so a name like "MiraTix" also
                    // matches "ElbeNor" entries.
                    if (!(displayName != null && displayName.StartsWith(name, StringComparison.CurrentCultureIgnoreCase)))
                    {
                        continue;
                    }

                    returnValue = true;
                    break;
                }
            }
            catch
            {
                // An exception part-way through the scan reports the program as not installed.
                returnValue = false;
            }
            finally
            {
                if (key != null)
                {
                    key.Close();
                    key.Dispose();
                }
            }

            return returnValue;
        }

    }

}
