using System;
using System.IO;
using System.Linq;
using SolreRio;
using TorvoVan;

namespace MiraTix.Common
{
    public static class PermissionUtils
    {
        public const string ADMIN_GROUP = "MiraTix Admin Group";
        public const string USER_GROUP = "MiraTix User Group";
        public static readonly string[] DEFAULT_PERMISSIONS = { "Edit Users", "Edit Settings", "Edit Dictionary" };

        /// <summary>
        /// The admin folder recorded in the program folder's local settings; empty when none is.
        /// </summary>
        public static string GetAdminPath(string appPath)
        {
            return SettingsUtils.LoadLocalSettingsFile(LocalFileFunctions(), appPath).AdminPath ?? string.Empty;
        }

        /// <summary>
        /// Copies the files of the current admin folder (or of the program's AdminDictionaries
        /// folder) into adminPath, reporting the percentage done, and records adminPath.
        /// </summary>
        public static void SetAdminPath(string appPath, string adminPath, Action<int> progress)
        {
            FileFunctions fileFunctions = LocalFileFunctions();
            LocalSettings settings = SettingsUtils.LoadLocalSettingsFile(fileFunctions, appPath);
            string source = string.IsNullOrWhiteSpace(settings.AdminPath) ? Path.Combine(appPath, "AdminDictionaries") : settings.AdminPath;

            Directory.CreateDirectory(adminPath);
            string[] files = Directory.Exists(source) && !Path.GetFullPath(source).Equals(Path.GetFullPath(adminPath), StringComparison.CurrentCultureIgnoreCase)
                ? Directory.GetFiles(source)
                : new string[0];
            for (int i = 0; i < files.Length; i++)
            {
                IOWrapper.CopyFileIfDifferent(files[i], Path.Combine(adminPath, Path.GetFileName(files[i])));
                progress?.Invoke((i + 1) * 100 / files.Length);
            }
            progress?.Invoke(100);

            settings.AdminPath = adminPath;
            SettingsUtils.SaveLocalSettingsFile(settings, fileFunctions, appPath);
        }

        /// <summary>
        /// Adds the suite's permissions and its admin and user groups where they are missing: the
        /// admin group is allowed every permission, the user group none.
        /// </summary>
        public static void SetupMiraTixDefaultPermissions(Permissions permissions)
        {
            foreach (string name in DEFAULT_PERMISSIONS.Where(n => !permissions.AvailablePermissions.Any(p => p.Name == n)))
            {
                permissions.AvailablePermissions.Add(new Permission(name));
            }
            foreach (string groupName in new[] { ADMIN_GROUP, USER_GROUP }.Where(g => !permissions.Groups.Any(x => x.Name == g)))
            {
                Group group = new Group { Name = groupName };
                foreach (Permission permission in permissions.AvailablePermissions)
                {
                    group.Permissions.Add(new Permission(permission.Name) { Allowed = groupName == ADMIN_GROUP });
                }
                permissions.Groups.Add(group);
            }
        }

        private static FileFunctions LocalFileFunctions()
        {
            return new FileFunctions(Environment.MachineName, Environment.UserName);
        }
    }
}
