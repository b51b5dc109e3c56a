using TorvoVan;
using Microsoft.Win32;
using System.IO;
namespace MiraTix.Manager
{
  public static class RegistrySettings
  {
    private const string ZALDERENProgKey = "Software\\ZALDEREN Software\\{0}";
    private const string ZALDERENProgKeyx64 = "Software\\Wow6432Node\\ZALDEREN Software\\{0}";

    private const string ZALDERENFormsDefaultFolder = @"C:\ZALDERENForms";
    private const string InstallFolder = "Install Folder";

    #region properties

    /// <summary>
    /// Looks in the 32-bit view key first, then the native key, then the fixed default folder.
    /// Returns empty if none of these exist.
    /// </summary>
    public static string ZALDERENFormsFolder
    {
      get
      {
        string folder = string.Empty;
        folder = getLocalMachineKeyValue(string.Format(ZALDERENProgKeyx64, "ZALDERENForms"), InstallFolder) as string;
        if (!string.IsNullOrWhiteSpace(folder))
        {
          return folder;
        }

        folder = getLocalMachineKeyValue(string.Format(ZALDERENProgKey, "ZALDERENForms"), InstallFolder) as string;
        if (!string.IsNullOrWhiteSpace(folder))
        {
          return folder;
        }

        // try to get a default install location from ZALDERENForms
        folder = ZALDERENFormsDefaultFolder;
        if (!Directory.Exists(folder))
        {
          return string.Empty;
        }

        return folder;
      }
    }
    #endregion

    #region registry methods

    /// <summary>
    /// Returns the result of a local machine key based on the key name
    /// </summary>
    /// <param name="pKeyName">Can ibe seg soemthing like @SOFTWARE//somekey</param>
    private static RegistryKey getLocalMachineRegistryKey(string pKeyName)
    {
      try
      {
        // Returns null when the key is absent. Errors are logged and also give null, so callers
        // fall through to the next source.
        return Registry.LocalMachine.OpenSubKey(pKeyName);
      }
      catch (System.Exception e)
      {
        Log.Print(e);
      }
      return null;
    }

    /// <summary>
    /// Retrieves and returns the value of the specific key. 
    /// </summary>
    /// <param name="keyName">pass whole path seperated with "//"</param>
    private static object getLocalMachineKeyValue(string keyName, string valueName)
    {
      RegistryKey key = getLocalMachineRegistryKey(keyName);
      // Non-string values become null through the "as string" casts in the callers.
      return key?.GetValue(valueName);
    }

    #endregion
  }
}
