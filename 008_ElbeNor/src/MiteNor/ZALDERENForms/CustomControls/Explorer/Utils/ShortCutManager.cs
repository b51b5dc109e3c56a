/*
 * Reads and writes Windows shortcut files through a COM class looked up by a fixed CLSID. Each
 * method creates its own instance and calls CreateShortcut, TargetPath and Save on it late-bound.
 */
using System;

namespace MiteNor.ZALDERENForms.CustomControls.Explorer.Utils
{
    class ShortCutManager
    {
        public static string GetShortcutTargetFile(string linkPathName)
        {
            string targetPath = string.Empty;
            // No interop type is referenced, so every member call below is resolved at run time
            // and an error shows up only when that call runs.
            Type shellType = Type.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8"));
            dynamic shell = Activator.CreateInstance(shellType);
            var shortCut = (dynamic)shell.CreateShortcut(linkPathName);
            targetPath = shortCut.TargetPath;
            shell = null;

            return targetPath;

        }

        public static void CreateShortCut(string linkPathName, string targetPath)
        {
            Type shellType = Type.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8"));
            dynamic shell = Activator.CreateInstance(shellType);
            var shortCut = (dynamic)shell.CreateShortcut(linkPathName);
            shortCut.TargetPath = targetPath;
            // Save writes the link to linkPathName; setting TargetPath alone changes nothing on
            // disk.
            shortCut.Save();
            shell = null;
        }
    }
}
